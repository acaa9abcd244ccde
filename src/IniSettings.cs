using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics;

namespace IniFile
{
   public class IniSettings
   {
      #region Private members

      System.IO.FileStream oIniFile; // Working with FileStream since not able to reopen a file in read/write mode after a StreamReader has opened the same file in Read mode
      string sFileName;
      SortedDictionary<string, string> oDict = new SortedDictionary<string, string>();
      Regex oRegexFileSectionID = new Regex(@"^\[[A-Za-z0-9 _.]*\]$");
      Regex oRegexValidID = new Regex(@"^[A-Za-z0-9 _.]+$");
      NumberFormatInfo numberFormatInfo = CultureInfo.InvariantCulture.NumberFormat;

      #endregion Private members


      #region Constructor and methods for reading and writing IniFile

      /// <summary>
      /// Instansiate IniSettings to be used after looking up all settings in a file
      /// REMARK: If less than a path is given, the CommonApplicationData folder with the current program name is used.
      /// If this file doesn't exist, but a file with the same name exists in the current working directory, that file is copied to the CommonApplicationData folder
      /// </summary>
      /// <param name="sFile">Lookup settings in this file</param>
      public IniSettings(string sFile)
      {
         StreamReader sr;
         string s;
         string sSection = "";
         int ixSeparator;
         string sKey;
         
         // Open file, create it first if it doesn't exist
         // Catch exceptions to avoid Repair, Send Error etc. from Windows to be presented to user.
         try
         {
            // If the file name doesn't contain the directory separator ("\" on Windows, "/" on Linux), assume that the ini file should lie in the "Program Files" (common apps data) folder
            if (!sFile.Contains(Path.DirectorySeparatorChar))
            {
               string sProgramFilesDataDir = ProgramDataDir();
               if (! File.Exists(sProgramFilesDataDir + Path.DirectorySeparatorChar + sFile))
               {
                  if (File.Exists(sFile))
                  {
                     // File with same name exists in working directory, but a corresponfing file doesn't exist already in Program Files directory.
                     // --> Copy file from working directory to Program Files directory
                     MoveIniFile(sFile);
                  }
               }
               // From here on sFile is the full path in the program data folder, which Persist
               // later rewrites.
               sFile = sProgramFilesDataDir + Path.DirectorySeparatorChar + sFile;
            }

            // OpenOrCreate creates an empty file on first run, so the File.Exists check below is
            // always true after this succeeds.
            this.oIniFile = System.IO.File.Open(sFile, FileMode.OpenOrCreate, FileAccess.ReadWrite); // See: FileStream Constructor / FileMode Enumeration
         }
         catch(Exception Err)
         {
            throw Err;
         }

         // Get settings from disk
         if (File.Exists(sFile))
         {
            sr = new StreamReader(oIniFile);
            while (sr.EndOfStream == false)
            {
               s = sr.ReadLine();
               if (s.Length > 0)
               {
                  if (oRegexFileSectionID.IsMatch(s))
                  {
                     // The section stays in force for every following line until the next
                     // bracketed header; lines before any header, or after the "[]" that Persist
                     // writes when the empty section doesn't sort first, get the empty section, key
                     // "|Name".
                     sSection = s.Substring(1, s.Length - 2);
                  }
                  else if (s.Contains(","))  // A line with no separator holds no setting and is skipped
                  {
                     ixSeparator = s.IndexOf(",");
                     // Split Settings into Key and Value
                     sKey = sSection + "|" + s.Substring(0, ixSeparator); // "|" as delimiter between section and key

                     // REMARK: A key given twice in a section keeps its last value; saving writes each key once
                     oDict[sKey] = s.Substring(ixSeparator + 1);
                  }
               }
            }
         }

         sFileName = sFile;
         // The stream is not held open; Persist opens the file again by name.
         oIniFile.Close(); // Close, to free resource when application doesn't terminate correctly and calls Dispose
      } // end constructor


      /// <summary>
      /// Get the CommonApplicationData folder for the current program (process name without suffix), creating it if missing
      /// </summary>
      /// <returns>The program's data directory</returns>
      public string ProgramDataDir()
      {
         string sProgDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
         string sProcessName = Process.GetCurrentProcess().ProcessName;
         string sDataDir = sProgDataDir + Path.DirectorySeparatorChar + sProcessName;

         //Check if process has a .<suffix>. In that case remove this suffix.
         if (sProcessName.Contains(@"."))
         {
            sProcessName = sProcessName.Substring(0, sProcessName.IndexOf(@"."));
            sDataDir = sProgDataDir + Path.DirectorySeparatorChar + sProcessName;
         }

         try
         {
            if (!Directory.Exists(sDataDir))
            {
               Directory.CreateDirectory(sDataDir);
            }
         }
         catch(Exception Err)
         {
            throw Err;
         }
         return sDataDir;
      } // end ProgramDataDir()


      public string MoveIniFile(string sFile)
      {
         // Opening the file resolves the working-folder name to its full path, which File.Copy
         // uses as the source.
         oIniFile = System.IO.File.Open(sFile, FileMode.Open, FileAccess.Read);
         string sFull = oIniFile.Name;
         oIniFile.Close();

         string sCommonAppsDataDir = ProgramDataDir();

         // File doesn't exist in Common app dir --> Copy file
         try
         {
            // The file is copied, not moved; the working-folder copy is left in place and never
            // overwrites an existing one.
            if (File.Exists(sCommonAppsDataDir + Path.DirectorySeparatorChar + sFile) == false)
            {
               File.Copy(sFull, sCommonAppsDataDir + Path.DirectorySeparatorChar + sFile);
            }
         }
         catch (Exception Err)
         {
            throw Err;
         }

         return sCommonAppsDataDir;
      } // end MoveIniFile


      /// <summary>
      /// Save all read and written settings to the file on disk.
      /// </summary>
      public void Persist()
      {
         // false truncates the file; everything on disk is replaced by the current dictionary
         // contents.
         var oWriter = new StreamWriter(sFileName, false);
         string sLastSection = "";
         string sKey = "";
         int ixSeparator;
         string sSection = "";
         // SortedDictionary enumerates in key order, so all keys of one section come out together
         // and each header is written once. Keys are compared as whole strings including the "|"
         // delimiter.
         foreach (KeyValuePair<string, string> oSetting in oDict)
         {
            ixSeparator = oSetting.Key.IndexOf('|');
            sSection = oSetting.Key.Substring(0, ixSeparator);
            if (sLastSection != sSection)
            {
               sLastSection = sSection;
               oWriter.WriteLine("[" + sSection + "]");
            }
            sKey = oSetting.Key.Substring(ixSeparator + 1);
            oWriter.WriteLine(sKey + "," + oSetting.Value);
         }
         oWriter.Close();
      } // end Persist


      #endregion Constructor and methods for reading and writing IniFile


      #region Methods for reading and saving settings

      /// <summary>
      /// Get the setting value for a specified section and setting key
      /// </summary>
      /// <param name="sSection">The section where the setting exists</param>
      /// <param name="sKey">The setting to be found</param>
      /// <param name="sDefault">Default value, if the setting isn't found</param>
      /// <returns></returns>
      public string GetStr(string sSection, string sKey, string sDefault)
      {
         string sCompleteKey = sSection + "|" + sKey;
         if (oDict.ContainsKey(sCompleteKey))
         {
            return oDict[sCompleteKey];
         }
         else
         {
            return sDefault;
         }
      } // end GetStr()


      public bool GetBool(string sSection, string sKey, bool bDefault)
      {
         // A stored value that is not "True" or "False" (any case) makes Parse throw rather than
         // fall back to the default.
         return Boolean.Parse(GetStr(sSection, sKey, bDefault.ToString()));
      } // end GetBool()


      public int GetInt(string sSection, string sKey, int iDefault)
      {
         // Uses the current culture, as does SaveInt, so the file is read back the same way only
         // under a compatible culture.
         return int.Parse(GetStr(sSection, sKey, iDefault.ToString())); // returns 32-bit integer
      } // end GetInt()


      public double GetDouble(string sSection, string sKey, double dDefault)
      {
         // Both the default and the stored value go through the invariant culture, so "1.5" is
         // read the same on any machine, matching SaveDouble.
         return Double.Parse(GetStr(sSection, sKey, dDefault.ToString(numberFormatInfo)), numberFormatInfo);
      } // end GetDouble()


      /// <summary>
      /// Save a value a specified section/key.
      /// </summary>
      /// <param name="sSection">The section where sKey belongs</param>
      /// <param name="sKey">The setting to save/change</param>
      /// <param name="sValue">The value for a given key</param>
      public void SaveStr(string sSection, string sKey, string sValue)
      {
         string sCompleteKey = sSection + "|" + sKey;

         // Only letters, digits, space, underscore and dot are accepted, so names can never
         // contain "|" or "," and the section/key split in Persist and the constructor stays
         // unambiguous. Values are not checked; a value with a line break would split into
         // separate lines when reread.
         if (oRegexValidID.IsMatch(sSection))
         {
            if (oRegexValidID.IsMatch(sKey))
            {
               // Removing first lets Add replace an existing value; the result is the same as
               // assigning through the indexer.
               if (oDict.ContainsKey(sCompleteKey))
               {
                  oDict.Remove(sCompleteKey);
               }
               oDict.Add(sCompleteKey, sValue);
            }
            else
            {
               throw new System.Exception("Invalid key identifier: " + sKey);
            }
         }
         else
         {
            throw new System.Exception("Invalid section identifier: " + sSection);
         }
      } // end SaveStr


      public void SaveBool(string sSection, string sKey, bool bValue)
      {
         SaveStr(sSection, sKey, bValue.ToString());
      }


      public void SaveInt(string sSection, string sKey, int iValue)
      {
         SaveStr(sSection, sKey, iValue.ToString());
      }


      public void SaveDouble(string sSection, string sKey, double dValue)
      {
         SaveStr(sSection, sKey, dValue.ToString(numberFormatInfo));
      }


      /// <summary>
      /// Remove section by deleting all settings beginning with sSectionId and separator (|)
      /// </summary>
      /// <param name="sSectionId"></param>
      public void DeleteSection(string sSectionId)
      {
         List<KeyValuePair<string, string>> oToDelete = new List<KeyValuePair<string, string>>();
         foreach (KeyValuePair<string, string> oSetting in oDict)
         {
            // The trailing "|" keeps section "A" from also removing keys of section "AB".
            if (oSetting.Key.StartsWith(sSectionId + "|"))
            {
               oToDelete.Add(oSetting);
            }
         }
         // Actually remove selected entries:
         foreach (KeyValuePair<string, string> oSetting in oToDelete)
         {
            oDict.Remove(oSetting.Key);
         }
      } // end DeleteSection()


      /// <summary>
      /// Remove key form IniFile structure
      /// </summary>
      /// <param name="sSection"></param>
      /// <param name="sKey"></param>
      public void DeleteKey(string sSection, string sKey)
      {
         string sCompleteKey = sSection + "|" + sKey;
         // Deleting a key that is absent does nothing.
         if (oDict.ContainsKey(sCompleteKey))
         {
            oDict.Remove(sCompleteKey);
         }
      } // end DeleteKey()


      public bool IsPresent(string sSection, string sKey)
      {
         string sCompleteKey = sSection + "|" + sKey;
         return oDict.ContainsKey(sCompleteKey);
      }

      #endregion Methods for reading and saving settings


   }
}
