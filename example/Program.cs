/*
 * Connects the component to the server named by the first two arguments and logs in with the next
 * two. It prints the login code and error text without checking them, so the statements still run
 * after a refused login. It then prints every returned row of each statement, values joined by " |
 * ", or the error text when EjecutarSQL returns nonzero.
 */
using System;
using KGnMntabBD;

namespace Example
{
    /// <summary>
    /// Plays the desktop application's part: host, port, user and password, then each SQL
    /// statement to run through EjecutarSQL.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KGnMntab component = new KGnMntab();
            component.Set_Appserver(args[0], args[1]);
            object login;
            string error;
            int result = component.ProgramLogin(new object[] { args[2], args[3] }, out login, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + error);
            for (int i = 4; i < args.Length; i++)
            {
                object rows;
                if (component.EjecutarSQL(new object[] { args[i] }, out rows, out error) == 0)
                {
                    foreach (object[] row in (object[])rows)
                    {
                        Console.WriteLine(string.Join(" | ", row));
                    }
                }
                else
                {
                    Console.WriteLine(error);
                }
            }
            component.Dispose();
        }
    }
}
