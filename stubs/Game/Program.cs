// Plain stand-in for the game program that the launcher starts, not the game:
// it shows the arguments it was started with.
using System.Windows.Forms;

namespace Game
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            MessageBox.Show("Started with " + args.Length + " arguments:\n" + string.Join("\n", args), "Game");
        }
    }
}
