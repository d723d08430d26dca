// The app's host: Unity would load the scene files and run the frames; here the Player registers a
// builder for each scene the code loads, starts the first scene and runs frames on the commands it
// reads from standard input.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Hosting;

namespace Player
{
    public static class Program
    {
        /// <summary>
        /// Engine state is reset first, then every scene builder is registered, then the first
        /// scene is loaded, and a single frame runs before any command is read.
        /// </summary>
        public static int Main(string[] args)
        {
            // With no argument the host starts fetch-content; with "menu" as the first argument it
            // starts that scene instead, and later arguments are ignored.
            string first = args.Length > 0 ? args[0] : "fetch-content";
            Engine.Reset();
            Scenes.RegisterAll();
            Engine.LoadFirstScene(first);
            Engine.Step();
            // The loop ends when input runs out or once quitting has been requested, whether by
            // the quit command or by a scene's own code; each line is trimmed before it is parsed.
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null) Execute(line.Trim());
            // When input ends without a quit, Application.Quit is still called, so both ways out
            // end the same way, and the exit code is always 0.
            if (!Engine.QuitRequested) Application.Quit();
            return 0;
        }

        /// <summary>
        /// Splits a command line into a command word and the rest as its argument. Command words
        /// match case-sensitively, and any unknown word, such as "help", prints the command list.
        /// </summary>
        static void Execute(string line)
        {
            // A blank line does nothing, so empty input lines are skipped silently.
            if (line.Length == 0) return;
            // A count of 2 splits only at the first space, so "click Play Button" gives the
            // argument "Play Button"; with no space the argument is "".
            string[] parts = line.Split(new[] { ' ' }, 2);
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "wait":
                    float seconds;
                    // The invariant culture makes "wait 0.5" mean half a second on any system
                    // locale; "wait 0,5" fails to parse and prints the usage line.
                    if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) Engine.Run(seconds);
                    else Console.WriteLine("usage: wait SECONDS");
                    break;
                case "click":
                    // Two frames run only after a successful click; a failed click runs none.
                    if (Engine.Click(arg)) { Engine.Step(); Engine.Step(); }
                    else Console.WriteLine("no active button or toggle named " + arg);
                    break;
                case "key":
                    KeyCode key;
                    // Parsing ignores case, so "key space" and "key Space" give the same KeyCode;
                    // like any Enum.TryParse call it also accepts a number.
                    if (Enum.TryParse(arg, true, out key)) { Engine.PressKey(key); Engine.Step(); Engine.Step(); }
                    else Console.WriteLine("unknown key " + arg);
                    break;
                case "axis":
                    // The argument is split on single spaces, so "axis Horizontal  1" with two
                    // spaces gives three parts and prints the usage line.
                    string[] axis = arg.Split(' ');
                    float value;
                    if (axis.Length == 2 && float.TryParse(axis[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value)) Engine.SetAxis(axis[0], value);
                    else Console.WriteLine("usage: axis NAME VALUE");
                    break;
                case "show":
                    // With no name, each line of the screen description is printed; the break
                    // inside the braces leaves the switch.
                    if (arg.Length == 0) { foreach (string s in Engine.DescribeScreen()) Console.WriteLine(s); break; }
                    GameObject g = GameObject.Find(arg);
                    // Position and eulerAngles are world values, eulerAngles in degrees, while
                    // localScale is relative to the parent.
                    Console.WriteLine(g == null ? "no active object named " + arg : arg + ": position " + g.transform.position + ", rotation " + g.transform.eulerAngles + ", scale " + g.transform.localScale);
                    break;
                case "quit":
                    // Only requests the quit; Main's loop checks QuitRequested before it reads the
                    // next line.
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("commands: wait SECONDS, click NAME[#N], key KEY, axis NAME VALUE, show [NAME], quit");
                    break;
            }
        }
    }
}
