// The app's resource ids: the Resource class that classic Xamarin.Android projects checked in as
// Resources/Resource.designer.cs, generated from the resources in this folder (one constant for each
// anim, array, color, drawable, font, id declared in a layout or menu, layout, menu, mipmap, string
// and style). Values follow aapt's 0x7Fttnnnn scheme: tt is the type, nnnn the index within it.
// Android.Resource.* (framework ids such as Android.Resource.Id.Home) belong to the host.
namespace Wordpress;

public partial class Resource
{
    public partial class Animation
    {
        public const int abc_fade_out = 0x7F010000;
        public const int fade_in = 0x7F010001;
        public const int flipslide_in = 0x7F010002;
        public const int flipslide_out = 0x7F010003;
        public const int rotate_fab_btn = 0x7F010004;
        public const int slide_bottom = 0x7F010005;
    }

    public partial class Array
    {
        public const int titles = 0x7F020000;
    }

    public partial class Color
    {
        public const int accent = 0x7F050000;
        public const int card_background_light = 0x7F050001;
        public const int colorAccent = 0x7F050002;
        public const int colorPrimary = 0x7F050003;
        public const int colorRed = 0x7F050004;
        public const int colorWhite = 0x7F050005;
        public const int gold = 0x7F050006;
        public const int gray_900 = 0x7F050007;
        public const int orange = 0x7F050008;
        public const int primary = 0x7F050009;
        public const int primary_dark = 0x7F05000A;
        public const int trans_white = 0x7F05000B;
        public const int white = 0x7F05000C;
    }

    public partial class Drawable
    {
        public const int alert_box_icon = 0x7F070000;
        public const int AppLogo = 0x7F070001;
        public const int bookmarked_file = 0x7F070002;
        public const int Error = 0x7F070003;
        public const int ic_fab_star = 0x7F070004;
        public const int ic_fab_star_on = 0x7F070005;
        public const int ic_heart = 0x7F070006;
        public const int ic_home_black_24dp = 0x7F070007;
        public const int ic_launcher = 0x7F070008;
        public const int ic_more = 0x7F070009;
        public const int loading_shape = 0x7F07000A;
        public const int material_shape = 0x7F07000B;
        public const int no_icon = 0x7F07000C;
        public const int Placeholder = 0x7F07000D;
        public const int placeholder = 0x7F07000E;
        public const int placeholder_image_grey = 0x7F07000F;
        public const int progress = 0x7F070010;
        public const int shimmer_placeholder = 0x7F070011;
        public const int te = 0x7F070012;
    }

    public partial class Font
    {
        public const int GESSTextBold = 0x7F080000;
        public const int GESSTextLight = 0x7F080001;
        public const int GESSTwoBold = 0x7F080002;
        public const int GESSTwoLight = 0x7F080003;
        public const int Hacen_Algeria_Light = 0x7F080004;
    }

    public partial class Id
    {
        public const int about_name = 0x7F0A0000;
        public const int about_site = 0x7F0A0001;
        public const int about_version = 0x7F0A0002;
        public const int Acquisition = 0x7F0A0003;
        public const int action_search = 0x7F0A0004;
        public const int adCard = 0x7F0A0005;
        public const int ads_card_view = 0x7F0A0006;
        public const int adView = 0x7F0A0007;
        public const int adView1 = 0x7F0A0008;
        public const int AfricaMenu = 0x7F0A0009;
        public const int ArabClubMenu = 0x7F0A000A;
        public const int author = 0x7F0A000B;
        public const int authorAvatar = 0x7F0A000C;
        public const int authorHolder = 0x7F0A000D;
        public const int authorName = 0x7F0A000E;
        public const int avatar = 0x7F0A000F;
        public const int barChart = 0x7F0A0010;
        public const int bigCardsButton = 0x7F0A0011;
        public const int bookmarkO = 0x7F0A0012;
        public const int botlandIIMenu = 0x7F0A0013;
        public const int content_frame = 0x7F0A0014;  // 2131361812, the value that Fragments/CategoryAdapter.cs once wrote as a number
        public const int botolaProMenu = 0x7F0A0015;
        public const int btnReload = 0x7F0A0016;
        public const int BundMenu = 0x7F0A0017;
        public const int card = 0x7F0A0018;
        public const int card_view_message = 0x7F0A0019;
        public const int CardMessage = 0x7F0A001A;
        public const int cardMessage = 0x7F0A001B;
        public const int category = 0x7F0A001C;
        public const int click = 0x7F0A001D;
        public const int comment_count = 0x7F0A001E;
        public const int content = 0x7F0A001F;
        public const int Cupmenu = 0x7F0A0020;
        public const int date = 0x7F0A0021;
        public const int dayNightButton = 0x7F0A0022;
        public const int descWebView = 0x7F0A0023;
        public const int details = 0x7F0A0024;
        public const int drawer_layout = 0x7F0A0025;
        public const int englMenu = 0x7F0A0026;
        public const int error_section = 0x7F0A0027;
        public const int errorMessage = 0x7F0A0028;
        public const int exitBtn = 0x7F0A0029;
        public const int fab_favorite = 0x7F0A002A;
        public const int France1Menu = 0x7F0A002B;
        public const int grid_list = 0x7F0A002C;
        public const int grid_style = 0x7F0A002D;
        public const int hidden_view = 0x7F0A002E;
        public const int HomeFrame = 0x7F0A002F;
        public const int homeHorizontal = 0x7F0A0030;
        public const int horizontalRecycler = 0x7F0A0031;
        public const int horizontalTitle = 0x7F0A0032;
        public const int image = 0x7F0A0033;
        public const int imageView = 0x7F0A0034;
        public const int italyMenu = 0x7F0A0035;
        public const int item_overflow = 0x7F0A0036;
        public const int ivAuthorPic = 0x7F0A0037;
        public const int ivProfilePhotoDetail = 0x7F0A0038;
        public const int KSBMenu = 0x7F0A0039;
        public const int like_count = 0x7F0A003A;
        public const int live_score_outcome = 0x7F0A003B;
        public const int mAdView = 0x7F0A003C;
        public const int magazine_style = 0x7F0A003D;
        public const int MasjidAddress = 0x7F0A003E;
        public const int MasjidName = 0x7F0A003F;
        public const int match_date = 0x7F0A0040;
        public const int match_stadium = 0x7F0A0041;
        public const int match_time = 0x7F0A0042;
        public const int menu_comments = 0x7F0A0043;
        public const int menu_font = 0x7F0A0044;
        public const int menu_search = 0x7F0A0045;
        public const int menu_translate = 0x7F0A0046;
        public const int messageBox = 0x7F0A0047;
        public const int messageCard = 0x7F0A0048;
        public const int minusBtn = 0x7F0A0049;
        public const int more = 0x7F0A004A;
        public const int moreHeaderTitle = 0x7F0A004B;
        public const int mRecyclerView = 0x7F0A004C;
        public const int name = 0x7F0A004D;
        public const int NameCat = 0x7F0A004E;
        public const int nav_articles = 0x7F0A004F;
        public const int nav_Categories = 0x7F0A0050;
        public const int nav_Check = 0x7F0A0051;
        public const int nav_gallary = 0x7F0A0052;
        public const int nav_home = 0x7F0A0053;
        public const int nav_LiveScore = 0x7F0A0054;
        public const int nav_More = 0x7F0A0055;
        public const int nav_Rate = 0x7F0A0056;
        public const int nav_schedule = 0x7F0A0057;
        public const int nav_Share = 0x7F0A0058;
        public const int nav_Users = 0x7F0A0059;
        public const int nav_Videos = 0x7F0A005A;
        public const int nav_view = 0x7F0A005B;
        public const int news_pager = 0x7F0A005C;
        public const int newsRecylerView = 0x7F0A005D;
        public const int notifButton = 0x7F0A005E;
        public const int pauseBtn = 0x7F0A005F;
        public const int PlayerName = 0x7F0A0060;
        public const int plusBtn = 0x7F0A0061;
        public const int postAuthor = 0x7F0A0062;
        public const int postBody = 0x7F0A0063;
        public const int postLimits = 0x7F0A0064;
        public const int postPublished = 0x7F0A0065;
        public const int postThumb = 0x7F0A0066;
        public const int postTitle = 0x7F0A0067;
        public const int profileAppBar = 0x7F0A0068;
        public const int profilehorizontalList = 0x7F0A0069;
        public const int profileMessageCard = 0x7F0A006A;
        public const int profileRecyler = 0x7F0A006B;
        public const int profileSh = 0x7F0A006C;
        public const int profileTopHeader = 0x7F0A006D;
        public const int profiletvMessage = 0x7F0A006E;
        public const int profiletxtButton = 0x7F0A006F;
        public const int progress = 0x7F0A0070;
        public const int progress_circular = 0x7F0A0071;
        public const int progressBar = 0x7F0A0072;
        public const int pubdate = 0x7F0A0073;
        public const int radio_arabic = 0x7F0A0074;
        public const int radio_french = 0x7F0A0075;
        public const int read = 0x7F0A0076;
        public const int recycler = 0x7F0A0077;
        public const int recyclerView = 0x7F0A0078;
        public const int recyler = 0x7F0A0079;
        public const int related_card = 0x7F0A007A;
        public const int related_list = 0x7F0A007B;
        public const int root = 0x7F0A007C;
        public const int root_view = 0x7F0A007D;
        public const int rootLinear = 0x7F0A007E;
        public const int rootView = 0x7F0A007F;
        public const int save_size = 0x7F0A0080;
        public const int ScoreDetailRecycler = 0x7F0A0081;
        public const int sdCardView = 0x7F0A0082;
        public const int sdImage = 0x7F0A0083;
        public const int SecActionButton = 0x7F0A0084;
        public const int SecSubTitle = 0x7F0A0085;
        public const int sendFab = 0x7F0A0086;
        public const int seundNotifButton = 0x7F0A0087;
        public const int sh = 0x7F0A0088;
        public const int share = 0x7F0A0089;
        public const int shimmer = 0x7F0A008A;
        public const int shimmer_text = 0x7F0A008B;
        public const int shimmer_title = 0x7F0A008C;
        public const int shimmer_view_container = 0x7F0A008D;
        public const int shimmer_view_container_two = 0x7F0A008E;
        public const int shimmerText = 0x7F0A008F;
        public const int shimmertext = 0x7F0A0090;
        public const int size_bar = 0x7F0A0091;
        public const int size_value = 0x7F0A0092;
        public const int slidingTabs = 0x7F0A0093;
        public const int spainMenu = 0x7F0A0094;
        public const int startBtn = 0x7F0A0095;
        public const int subjectBox = 0x7F0A0096;
        public const int SubTitle = 0x7F0A0097;
        public const int swipeButton = 0x7F0A0098;
        public const int tab_layout = 0x7F0A0099;
        public const int tableLayout = 0x7F0A009A;
        public const int team1_pic = 0x7F0A009B;
        public const int team2_pic = 0x7F0A009C;
        public const int team_one = 0x7F0A009D;
        public const int team_two = 0x7F0A009E;
        public const int TeamOneImage = 0x7F0A009F;
        public const int TeamTwoImage = 0x7F0A00A0;
        public const int textView = 0x7F0A00A1;
        public const int textViewButton = 0x7F0A00A2;
        public const int thumbnail = 0x7F0A00A3;
        public const int TimeCard = 0x7F0A00A4;
        public const int Title = 0x7F0A00A5;
        public const int title = 0x7F0A00A6;
        public const int toolbar = 0x7F0A00A7;
        public const int total_time = 0x7F0A00A8;
        public const int tv_content = 0x7F0A00A9;
        public const int tv_date = 0x7F0A00AA;
        public const int tv_Name = 0x7F0A00AB;
        public const int tvAuthor = 0x7F0A00AC;
        public const int tvComments = 0x7F0A00AD;
        public const int tvMessage = 0x7F0A00AE;
        public const int tvPostTitle = 0x7F0A00AF;
        public const int tvPublished = 0x7F0A00B0;
        public const int tvTeamOne = 0x7F0A00B1;
        public const int tvTeamTwo = 0x7F0A00B2;
        public const int txt_AttacksOne = 0x7F0A00B3;
        public const int txt_AttacksTwo = 0x7F0A00B4;
        public const int txt_button = 0x7F0A00B5;
        public const int txt_Corner_kicksOne = 0x7F0A00B6;
        public const int txt_Corner_kicksTwo = 0x7F0A00B7;
        public const int txt_ErrorsOne = 0x7F0A00B8;
        public const int txt_ErrorsTwo = 0x7F0A00B9;
        public const int txt_Infiltration_casesOne = 0x7F0A00BA;
        public const int txt_Infiltration_casesTwo = 0x7F0A00BB;
        public const int txt_message = 0x7F0A00BC;
        public const int txt_Serous_attacksOne = 0x7F0A00BD;
        public const int txt_Serous_attacksTwo = 0x7F0A00BE;
        public const int txt_Shots_on_goalOne = 0x7F0A00BF;
        public const int txt_Shots_on_goalTwo = 0x7F0A00C0;
        public const int txt_try_again = 0x7F0A00C1;
        public const int txtBtn = 0x7F0A00C2;
        public const int txtButton = 0x7F0A00C3;
        public const int txtlike = 0x7F0A00C4;
        public const int txtlikeand = 0x7F0A00C5;
        public const int txtlikedislike = 0x7F0A00C6;
        public const int txtlikes = 0x7F0A00C7;
        public const int txtMessage = 0x7F0A00C8;
        public const int txtMessege = 0x7F0A00C9;
        public const int txtResult = 0x7F0A00CA;
        public const int txtshare = 0x7F0A00CB;
        public const int txtView_Message = 0x7F0A00CC;
        public const int UefaLidigMenu = 0x7F0A00CD;
        public const int unmark = 0x7F0A00CE;
        public const int vibrateNotifButton = 0x7F0A00CF;
        public const int videoplayerviews = 0x7F0A00D0;
        public const int videoThumbnail = 0x7F0A00D1;
        public const int videoTitle = 0x7F0A00D2;
        public const int videoViews = 0x7F0A00D3;
        public const int vidplayertitle = 0x7F0A00D4;
        public const int viewpager = 0x7F0A00D5;
        public const int webbview = 0x7F0A00D6;
        public const int webView = 0x7F0A00D7;
        public const int wifiOnlyButton = 0x7F0A00D8;
        public const int WorldClubMenu = 0x7F0A00D9;
        public const int WorldCupMenu = 0x7F0A00DA;
    }

    public partial class Layout
    {
        public const int about_us = 0x7F0D0000;
        public const int activity_deeplink = 0x7F0D0001;
        public const int activity_main = 0x7F0D0002;
        public const int activity_NewsSlider = 0x7F0D0003;
        public const int article_detail = 0x7F0D0004;
        public const int Comments = 0x7F0D0005;
        public const int error_card = 0x7F0D0006;
        public const int favorite_resent_layout = 0x7F0D0007;
        public const int feedsnewsrecyclerview_item = 0x7F0D0008;
        public const int font_size = 0x7F0D0009;
        public const int Fragment_Categories = 0x7F0D000A;
        public const int FragmentMatches = 0x7F0D000B;
        public const int fragmenycardlist = 0x7F0D000C;
        public const int Item_Category = 0x7F0D000D;
        public const int LiveScores_Details = 0x7F0D000E;
        public const int mail_fragment = 0x7F0D000F;
        public const int nav_header = 0x7F0D0010;
        public const int news_fragment = 0x7F0D0011;
        public const int post_card = 0x7F0D0012;
        public const int post_card_big = 0x7F0D0013;
        public const int post_card_small = 0x7F0D0014;
        public const int R_DetailProfile = 0x7F0D0015;
        public const int recyclerview = 0x7F0D0016;
        public const int Row_Comment = 0x7F0D0017;
        public const int RssRow = 0x7F0D0018;
        public const int RssRowHorizontal = 0x7F0D0019;
        public const int score_item_layout = 0x7F0D001A;
        public const int ScoreDetails_Row = 0x7F0D001B;
        public const int settings = 0x7F0D001C;
        public const int SingleUsersLayout = 0x7F0D001D;
        public const int Speech = 0x7F0D001E;
        public const int Splashscreen = 0x7F0D001F;
        public const int Users = 0x7F0D0020;
        public const int VidCommentsSheetContent = 0x7F0D0021;
        public const int VidDescriptionLayout = 0x7F0D0022;
        public const int video_row = 0x7F0D0023;
        public const int videoplayerlayout = 0x7F0D0024;
    }

    public partial class Menu
    {
        public const int activity_main_drawer = 0x7F0E0000;
        public const int article_menu = 0x7F0E0001;
        public const int bookmarksp = 0x7F0E0002;
        public const int menuTopLiveScore = 0x7F0E0003;
        public const int search_menu = 0x7F0E0004;
        public const int searchmenu = 0x7F0E0005;
        public const int video_types = 0x7F0E0006;
    }

    public partial class Mipmap
    {
        public const int ic_launcher = 0x7F0F0000;
        public const int ic_launcher_round = 0x7F0F0001;
        public const int profile_icon = 0x7F0F0002;
    }

    public partial class String
    {
        public const int about_version = 0x7F130000;
        public const int added_to_fave = 0x7F130001;
        public const int admin = 0x7F130002;
        public const int ads = 0x7F130003;
        public const int Africa_africa_cup_of_nations = 0x7F130004;
        public const int Anonymous = 0x7F130005;
        public const int api_url = 0x7F130006;
        public const int app_name = 0x7F130007;
        public const int arabic_font_1 = 0x7F130008;
        public const int arabic_font_2 = 0x7F130009;
        public const int banner_ad_unit_id = 0x7F13000A;
        public const int blog_link = 0x7F13000B;
        public const int bookmark = 0x7F13000C;
        public const int cancel = 0x7F13000D;
        public const int cant_load = 0x7F13000E;
        public const int color_team_One = 0x7F13000F;
        public const int color_team_Two = 0x7F130010;
        public const int delete_db_result = 0x7F130011;
        public const int description = 0x7F130012;
        public const int dialog_btn_delete_bookmark = 0x7F130013;
        public const int dialog_btn_delete_bookmark_send = 0x7F130014;
        public const int empty_description = 0x7F130015;
        public const int empty_result = 0x7F130016;
        public const int English_premier_league = 0x7F130017;
        public const int enter_this = 0x7F130018;
        public const int error_connection_text = 0x7F130019;
        public const int error_title = 0x7F13001A;
        public const int Europe_uefa_champions_league = 0x7F13001B;
        public const int folder_name = 0x7F13001C;
        public const int font_end = 0x7F13001D;
        public const int font_name = 0x7F13001E;
        public const int font_path = 0x7F13001F;
        public const int font_size_save = 0x7F130020;
        public const int font_size_title = 0x7F130021;
        public const int font_type = 0x7F130022;
        public const int football = 0x7F130023;
        public const int France_ligue_1 = 0x7F130024;
        public const int Germany_bundesliga = 0x7F130025;
        public const int gfullscreen = 0x7F130026;
        public const int grid_list_title = 0x7F130027;
        public const int grid_style_title = 0x7F130028;
        public const int Instertitial_Ad_Id = 0x7F130029;
        public const int InternetNot = 0x7F13002A;
        public const int interstitial_ad = 0x7F13002B;
        public const int is_connected = 0x7F13002C;
        public const int Italy_serie_a = 0x7F13002D;
        public const int Lang = 0x7F13002E;
        public const int lang = 0x7F13002F;
        public const int lang_arabic = 0x7F130030;
        public const int lang_french = 0x7F130031;
        public const int lato_regular_ttf = 0x7F130032;
        public const int lbl_checkconnection = 0x7F130033;
        public const int Lbl_CheckYourInternetConnection = 0x7F130034;
        public const int lbl_EmpetyList = 0x7F130035;
        public const int Lbl_Empty = 0x7F130036;
        public const int lbl_error = 0x7F130037;
        public const int Lbl_ErrorConnection = 0x7F130038;
        public const int Lbl_ErrorNetWorkMessage = 0x7F130039;
        public const int Lbl_ErrorSsl = 0x7F13003A;
        public const int Lbl_IsOnline = 0x7F13003B;
        public const int Lbl_NoComment = 0x7F13003C;
        public const int Lbl_NoDataFound = 0x7F13003D;
        public const int Lbl_NoFav = 0x7F13003E;
        public const int Lbl_SendMessage = 0x7F13003F;
        public const int Lbl_VPN = 0x7F130040;
        public const int like = 0x7F130041;
        public const int logout = 0x7F130042;
        public const int magazine_style_title = 0x7F130043;
        public const int mail_message = 0x7F130044;
        public const int mail_subject = 0x7F130045;
        public const int match_details = 0x7F130046;
        public const int menu_about = 0x7F130047;
        public const int menu_CatNews = 0x7F130048;
        public const int menu_check_update = 0x7F130049;
        public const int menu_comments = 0x7F13004A;
        public const int menu_gallery = 0x7F13004B;
        public const int menu_LiveScore = 0x7F13004C;
        public const int menu_more_apps = 0x7F13004D;
        public const int menu_news = 0x7F13004E;
        public const int menu_rate = 0x7F13004F;
        public const int menu_settings = 0x7F130050;
        public const int menu_share_app = 0x7F130051;
        public const int menu_users = 0x7F130052;
        public const int menu_Videos = 0x7F130053;
        public const int message_font = 0x7F130054;
        public const int message_share = 0x7F130055;
        public const int MOROCCO_BOTOLA_2 = 0x7F130056;
        public const int MOROCCO_BOTOLA_PRO = 0x7F130057;
        public const int MOROCCO_CUP = 0x7F130058;
        public const int n0 = 0x7F130059;
        public const int n1 = 0x7F13005A;
        public const int n12 = 0x7F13005B;
        public const int n15 = 0x7F13005C;
        public const int n2 = 0x7F13005D;
        public const int n4 = 0x7F13005E;
        public const int n6 = 0x7F13005F;
        public const int n7 = 0x7F130060;
        public const int nav_header_subtitle = 0x7F130061;
        public const int nav_header_title = 0x7F130062;
        public const int navigation_drawer_close = 0x7F130063;
        public const int navigation_drawer_open = 0x7F130064;
        public const int Netherlands_eredivisie = 0x7F130065;
        public const int new_post_notification = 0x7F130066;
        public const int new_posts = 0x7F130067;
        public const int no_connection = 0x7F130068;
        public const int no_data = 0x7F130069;
        public const int no_data_connection = 0x7F13006A;
        public const int No_Internet = 0x7F13006B;
        public const int no_internet = 0x7F13006C;
        public const int no_update = 0x7F13006D;
        public const int nointernet = 0x7F13006E;
        public const int NoInternetException = 0x7F13006F;
        public const int path_omar_light = 0x7F130070;
        public const int path_omar_regular = 0x7F130071;
        public const int possession = 0x7F130072;
        public const int prefAll = 0x7F130073;
        public const int read_aloud = 0x7F130074;
        public const int related_posts = 0x7F130075;
        public const int removed_from_fave = 0x7F130076;
        public const int retry = 0x7F130077;
        public const int search = 0x7F130078;
        public const int settings_big_cards = 0x7F130079;
        public const int settings_night_mode = 0x7F13007A;
        public const int settings_notif_sound = 0x7F13007B;
        public const int settings_notif_vibrate = 0x7F13007C;
        public const int settings_notifications = 0x7F13007D;
        public const int settings_post_limits = 0x7F13007E;
        public const int settings_swipe = 0x7F13007F;
        public const int settings_wifi_only = 0x7F130080;
        public const int share = 0x7F130081;
        public const int site = 0x7F130082;
        public const int site_domaine = 0x7F130083;
        public const int Spain_la_liga = 0x7F130084;
        public const int speech_exit = 0x7F130085;
        public const int speech_pause = 0x7F130086;
        public const int speech_start = 0x7F130087;
        public const int stat_attacks = 0x7F130088;
        public const int stat_corners = 0x7F130089;
        public const int stat_dangerous_attacks = 0x7F13008A;
        public const int stat_fouls = 0x7F13008B;
        public const int stat_offsides = 0x7F13008C;
        public const int stat_shots_on_goal = 0x7F13008D;
        public const int staticDb = 0x7F13008E;
        public const int text_alert_connected = 0x7F13008F;
        public const int Text_Font = 0x7F130090;
        public const int toast = 0x7F130091;
        public const int translate_title = 0x7F130092;
        public const int txt_share = 0x7F130093;
        public const int views = 0x7F130094;
        public const int WebsiteKey = 0x7F130095;
        public const int WordPress_Config = 0x7F130096;
        public const int World_arab_club_champions_cup = 0x7F130097;
        public const int World_fifa_club_world_cup = 0x7F130098;
        public const int World_world_cup = 0x7F130099;
        public const int Youtube_Api_Channel_Id = 0x7F13009A;
        public const int Youtube_Api_Key = 0x7F13009B;
    }

    public partial class Style
    {
        public const int PopupDark = 0x7F140000;
        public const int SplashTheme = 0x7F140001;
        public const int TextAppearance_AppCompat_Body2 = 0x7F140002;
        public const int Theme_MyTheme = 0x7F140003;
        public const int Theme_MyTheme_NoActionBar = 0x7F140004;
        public const int Theme_MyTheme_NoActionBar_TransparentStatus = 0x7F140005;
    }
}
