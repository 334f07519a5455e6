/*
 * Joins the command-line arguments into a firmware path and makes sure a fixed folder exists under
 * the temp directory. It then walks numbered subfolders f000, f001 and so on, and creates the
 * first one that is missing. The path and the new folder go to
 * HexFileConverter.ConvertHexToBinary; after that the memory map is reset and the folder path is
 * printed. Each failure handled here prints a message and returns 0, and other exceptions go to
 * Application_UnhandledException, which prints, waits for a line and exits with code 0.
 */
using System;
using System.IO;
namespace ConsoleApplication1
{
    /// <summary>
    /// Reads the firmware path from the arguments and creates the next free numbered working folder
    /// under the temp directory. It passes both to HexFileConverter.ConvertHexToBinary, then prints
    /// the folder path.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// メイン エントリ ポイント
        /// </summary>
        static int Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Application_UnhandledException);
            bool isDir = false;
            // Upper bound of the folder search: indexes 0 to 46 are tried, and reaching 47 ends
            // the program with an error.
            int count = 47;
            int mem_size = 0;

            HexFileConverter converter = new HexFileConverter();
            // A size of 0 makes Mem_Map create one block, and no area is made for it here.
            Mem_Map mem_map = new Mem_Map(mem_size);

            string folder_name = "";

            string arg_copy = "";

            // Each argument gets a trailing space, so a path split at spaces is joined again; for
            // "C:\fw" and "a.hex" the result is "C:\fw a.hex " with the last space kept. It stays
            // empty only when there are no arguments.
            foreach (string arg in args)
            {
                
                arg_copy += arg + " ";
            }

            string file_name = arg_copy;

            folder_name = System.IO.Path.GetTempPath();
            folder_name = folder_name + "Zalnodor.KPT-100";

            isDir = Directory.Exists(folder_name);



            if (file_name == "")
            {
                count = -1;
                folder_name = "";
                isDir = true;
                Console.Write("Can't open this program file.");
                Console.Read();
                isDir = false;
                return 0;
            }


            // The CreateDirectory failures caught below print a message and return 0; other
            // exceptions reach the unhandled-exception handler.
            if (!isDir)
            {
                try
                {
                    Directory.CreateDirectory(folder_name);
                }
                catch (ArgumentException)
                {
                    Console.Write("Can't open the firmware file.");
                    isDir = false;
                    return 0;
                }
                catch (PathTooLongException)
                {
                    Console.Write("Can't open the firmware file.");
                    isDir = false;
                    return 0;
                }
                catch (UnauthorizedAccessException)
                {
                    Console.Write("Can't open the firmware file.");
                    isDir = false;
                    return 0;
                }
                catch (DirectoryNotFoundException)
                {
                    Console.Write("Can't open the firmware file.");
                    isDir = false;
                    return 0;
                }
            }



            // Each appended segment is 6 characters ("\f007\" or "\f012\"), so Substring(cnt - 6)
            // removes exactly the segment of an existing folder before the next index is tried.
            // For example, if f000 and f001 exist, f002 is created.
            for (int i = 0; i <= count; i++)   //produce a folder
            {
                if (i < 10)
                {
                    folder_name += @"\f00" + Convert.ToString(i) + @"\";
                }
                else if (i >= 10 && i < count)
                {
                    folder_name += @"\f0" + Convert.ToString(i) + @"\";
                }
                else
                {
                    Console.Write("Can't open the firmware file.");
                    isDir = false;
                    return 0;
                }

                isDir = Directory.Exists(folder_name);

                if (!isDir)
                {
                    Directory.CreateDirectory(folder_name);
                    // Setting i past count leaves the loop with folder_name still ending in the
                    // new folder.
                    i = 100;
                }
                
                else
                {
                    try
                    {
                        int cnt = folder_name.Length;

                        folder_name = folder_name.Substring(0, cnt - 6);
                    }
                    catch (System.ArgumentOutOfRangeException)
                    {
                        Console.Write("Can't open the firmware file.");
                        isDir = false;
                        return 0;
                    }
                }
            }

            // Both values go by reference, so the folder path printed below is whatever
            // ConvertHexToBinary leaves in folder_name.
            converter.ConvertHexToBinary(ref file_name, ref folder_name);
            file_name = "";
            // No area was made for the block, so this only resets its start address, sizes and
            // state.
            mem_map.InitAllMemBlock();


            Console.Write(folder_name);
            Console.ReadLine();


            return 0;
        }
        public static void Application_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;

            if (ex != null)
            {
                ShowErrorMessage(ex, "Can't open the firmware file.");
            }
        }
        /// <summary>
        /// Copies the input stream to the output stream.
        /// </summary>
        private static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[32768];
            // The input is rewound before copying and again after, so it must be seekable, and the
            // caller can read it again from the start.
            input.Position = 0L;
            while (true)
            {
                int read = input.Read(buffer, 0, buffer.Length);
                // Read returns 0 at end of stream, which ends the 32 KB chunk loop.
                if (read <= 0)
                    break;
                output.Write(buffer, 0, read);
            }
            input.Position = 0L;
        }
        public static void ShowErrorMessage(Exception ex, string extraMessage)
        {
            Console.Write(extraMessage);
            Console.ReadLine();
            // Exits with code 0, the same code Main returns on success.
            Environment.Exit(0);
        }
    }
}
