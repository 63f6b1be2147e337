/*
 * Holds the program entry point, which returns at once without using its arguments.
 */
using System.Configuration.Install;
using System.Security.Principal;
using System.Windows.Forms;

namespace CopyFiles
{
    class Program
    {
        static void Main(string[] args)
        {
        }
    }
}
