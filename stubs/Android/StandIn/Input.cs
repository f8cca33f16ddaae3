// What the stand-in phone (stubs/Device) can do to a view besides tapping it; the stand-in views that
// take such input implement these. Not Android API.
using Android.Views;

namespace StandIn;

/// <summary>A list that a user can scroll to its end (load more).</summary>
public interface IScrollable { bool ScrollToEnd(); }

/// <summary>A list that a user can pull down to refresh.</summary>
public interface IRefreshable { bool Pull(); }

/// <summary>A list whose rows a user can swipe away.</summary>
public interface ISwipeable { bool SwipeRow(int index, bool toStart); }

/// <summary>Tabs or pages a user can pick by index or text.</summary>
public interface IPickable { bool Pick(string what); }

/// <summary>A field a user types into; submit is the keyboard's search/enter key.</summary>
public interface ITypeable { void Type(string text, bool submit); }

/// <summary>A menu shown as a view or overlay (drawer, popup): its items and what choosing one does.</summary>
public interface IMenuView
{
    IMenu Menu { get; }
    bool Select(IMenuItem item);
}
