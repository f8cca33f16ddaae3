// The stand-in phone's console: `Device <app dll> [--data DIR]`, then one command a line (see README).
using Device;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: Device <app dll> [--data DIR]");
    return 2;
}
var data = args.SkipWhile(a => a != "--data").Skip(1).FirstOrDefault() ?? Path.Combine(Path.GetTempPath(), "device-data");
var phone = new Phone(args[0], data);
Console.WriteLine(phone.Start());
string? line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim() is "quit" or "exit") break;
    Console.WriteLine("> " + line);
    Console.WriteLine(phone.Do(line));
}
return 0;
