/*
 * Writes a log through LogHelper's static calls in a fixed order: Create, the run settings,
 * OpenItems, the items, CloseItems, the summaries, then Close. It then reads the finished file
 * back with Reader and prints each item's type beside its key or message. It returns 2 when not
 * given exactly one folder argument, and 0 otherwise.
 */
using System;
using Microsoft.OBNORA.DataContract;
using Microsoft.OBNORA.ZenLib;

/// <summary>
/// Writes a RED log into the folder given on the command line, then reads it back.
/// </summary>
class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: Example <log folder>");
            return 2;
        }

        // Create returns the path of the new log file, which is kept so the same file can be read
        // back once Close has ended it; with true, Print and Error text also becomes GenericLog
        // items, as LogTests expects.
        string file = LogHelper.Create("Example", args[0], true);
        LogHelper.Serialize(new RunSettings { ToolName = "Example", ToolVersion = "1.0" });
        LogHelper.OpenItems();

        Check check = new Check { IssueClass = "Binary", IssueType = "NXCheck", Key = "C:\\app\\a.dll", Result = "PASS" };
        check.TargetToAttackSurface = new Target { Category = "Binary", Key = "C:\\app\\a.dll" };
        LogHelper.Serialize(check);
        // With no Result set, this check is expected to read back with Result "FAIL", as
        // SerializerTests asserts for an unset result.
        LogHelper.Serialize(new Check { IssueClass = "Binary", IssueType = "GSCheck", Key = "C:\\app\\b.dll" });
        AttackSurface surface = new AttackSurface { Key = "C:\\app\\a.exe" };
        // SetCategoryEnum stores the enum member's name, here "Process", in the Category string.
        surface.SetCategoryEnum(AttackSurfaceCategory.Process);
        LogHelper.Serialize(surface);

        LogHelper.Print("Checked {0} binaries", 2);
        LogHelper.Trace("Trace written to the log only");
        // Items must be closed before the summaries are written, so the summaries land after the
        // items element rather than inside it.
        LogHelper.CloseItems();
        LogHelper.Serialize(new Summaries());
        LogHelper.Close();

        // Reading happens only after Close, when the file is a complete document.
        RED red = Reader.GetRed(file);
        LogHelper.PrintBreak('-');
        Console.WriteLine(file);
        foreach (Item item in red.Items)
        {
            // The text is picked by the item's runtime type; an item of no known type falls back
            // to a "message" entry kept in its ExtensionData, and with neither the text is null
            // and prints as empty.
            object text = item is Check readCheck ? readCheck.Key
                : item is AttackSurface readSurface ? readSurface.Key
                : item is GenericLog log ? log.Message
                : item.ExtensionData != null && item.ExtensionData.dictionary.TryGetValue("message", out object message) ? message : null;
            Console.WriteLine("{0}: {1}", item.Type, text);
        }

        return 0;
    }
}
