using System;
using IniFile;

namespace IniExample
{
   class Program
   {
      /// <summary>
      /// Count the runs in a settings file, save one more value if given, persist and show what is read back
      /// </summary>
      /// <param name="args">[file [section key value]]; a bare file name lives in the program's data folder</param>
      /// <returns>0, or 1 when SaveStr rejects an identifier</returns>
      static int Main(string[] args)
      {
         string sFile = args.Length > 0 ? args[0] : "IniExample.ini";
         IniSettings oSettings = new IniSettings(sFile);

         oSettings.SaveInt("Main", "Runs", oSettings.GetInt("Main", "Runs", 0) + 1);
         if (args.Length >= 4)
         {
            try
            {
               oSettings.SaveStr(args[1], args[2], args[3]);
            }
            catch (Exception Err)
            {
               Console.Error.WriteLine(Err.Message);
               return 1;
            }
         }
         oSettings.Persist();

         // Read the persisted file back with a new instance
         oSettings = new IniSettings(sFile);
         Console.WriteLine("Data folder: " + oSettings.ProgramDataDir());
         Console.WriteLine("Main/Runs: " + oSettings.GetInt("Main", "Runs", 0));
         if (args.Length >= 4)
         {
            Console.WriteLine(args[1] + "/" + args[2] + ": " + oSettings.GetStr(args[1], args[2], ""));
         }
         return 0;
      } // end Main
   }
}
