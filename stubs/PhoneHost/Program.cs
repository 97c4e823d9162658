// The phone (stand-in for a Windows Phone 7.1 handset): starts Wellevio as the phone does, prints the screen as text
// and takes the user's touches from standard input, one command a line.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using WindowsPhone;

static class Program
{
    const string Help =
@"commands (one a line; <target> is an element's x:Name or the text it shows):
  tap <target>              tap a button, link, box, check box, switch, image, or an item of an open menu
  type <target> <text>      type into a text or password box
  enter [<target>]          press Enter in the focused (or named) box
  pick <list> <item>        pick an item (index or text) of a list, picker or pivot
  hold <list> <item>        hold a list item: its context menu opens (then tap a menu item)
  date <target> <yyyy-MM-dd> set a date picker
  link <text>               tap a link in the page's browser
  bar <text>                tap an app bar button or menu item
  back                      the back key
  answer ok|cancel          the answer to the next message box
  away / return             leave the app (start button) and come back
  wait <text>               wait until the screen shows the text
  screen                    show the screen again
  quit                      close the app and the phone";

    static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        Console.InputEncoding = Encoding.UTF8;
        Phone phone = Phone.Start(typeof(Wellevio.App).Assembly.Location, args.Contains("--fresh"));
        Console.WriteLine(Help);
        Console.WriteLine();
        Console.WriteLine(phone.Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            string[] w = line.Split(new[] { ' ' }, 2);
            string cmd = w[0].ToLowerInvariant();
            string rest = w.Length > 1 ? w[1].Trim() : "";
            string[] two = rest.Split(new[] { ' ' }, 2);
            string a1 = two[0], a2 = two.Length > 1 ? two[1] : "";
            Console.WriteLine("> " + line);
            try
            {
                switch (cmd)
                {
                    case "tap": phone.Tap(rest); break;
                    case "type": phone.Type(a1, a2); break;
                    case "enter": phone.Enter(rest.Length > 0 ? rest : null); break;
                    case "pick": phone.Pick(a1, a2); break;
                    case "hold": phone.Hold(a1, a2); break;
                    case "date": phone.SetDate(a1, DateTime.ParseExact(a2, "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
                    case "link": phone.Link(rest); break;
                    case "bar": phone.Bar(rest); break;
                    case "back": phone.Back(); break;
                    case "answer": phone.Answer(rest.ToLowerInvariant() == "cancel" ? MessageBoxResult.Cancel : MessageBoxResult.OK); continue;
                    case "away": phone.Away(); break;
                    case "return": phone.Return(); break;
                    case "wait": phone.WaitFor(rest, 30); break;
                    case "screen": break;
                    case "quit": phone.Close(); return 0;
                    default: Console.WriteLine(Help); continue;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e.Message);
            }
            try { Console.WriteLine(phone.Screen()); }
            catch (Exception e) { Console.WriteLine("! " + e.Message); }
            Console.WriteLine();
        }
        phone.Close();
        return 0;
    }
}
