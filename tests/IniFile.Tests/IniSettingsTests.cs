/*
 * Exercises IniSettings through its public calls: opening a file by full path or by bare name,
 * typed saves and reads with defaults, rejection of bad identifiers, the text that Persist writes,
 * and deletion. xUnit makes a new instance for each test, so the constructor gives every test its
 * own empty temp folder and Dispose removes that folder with everything in it. Only the bare-name
 * test reaches outside that folder, into the shared data folder and the working folder, and it
 * restores or removes what it touched.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Xunit;

namespace IniFile.Tests
{
   /// <summary>
   /// One class, so that the tests run one after another: the bare-name test changes the process-wide working folder
   /// </summary>
   public class IniSettingsTests : IDisposable
   {
      /// <summary>
      /// Runs once per test instance; the "N" format gives 32 hex digits with no hyphens, so
      /// concurrent runs never share a folder.
      /// </summary>
      string sDir = Path.Combine(Path.GetTempPath(), "IniFileTests_" + Guid.NewGuid().ToString("N"));

      public IniSettingsTests()
      {
         Directory.CreateDirectory(sDir);
      }

      public void Dispose()
      {
         Directory.Delete(sDir, true);
      } // end Dispose


      [Fact]
      public void OpenByPathReadsEachKeyAndCreatesMissingFile()
      {
         string sFile = Path.Combine(sDir, "app.ini");
         // Covers parsing: "Top,1" before any header belongs to the empty section, "x,a,b,c"
         // splits at its first comma only, the line without a comma and the blank line must not
         // stop parsing, and x exists separately in A and B.
         File.WriteAllText(sFile, "Top,1\n[A]\nx,a,b,c\nno separator\n\n[B]\nx,2\n");

         IniSettings oSettings = new IniSettings(sFile);
         Assert.Equal("1", oSettings.GetStr("", "Top", null));
         Assert.Equal("a,b,c", oSettings.GetStr("A", "x", null));
         Assert.Equal("2", oSettings.GetStr("B", "x", null));

         string sNewFile = Path.Combine(sDir, "new.ini");
         oSettings = new IniSettings(sNewFile);
         // Opening a path that doesn't exist is expected to create it as an empty file.
         Assert.Equal("", File.ReadAllText(sNewFile));
         Assert.False(oSettings.IsPresent("A", "x"));
      } // end OpenByPathReadsEachKeyAndCreatesMissingFile


      [Fact]
      public void OpenByBareNameCopiesFromWorkingFolderOnce()
      {
         string sName = "IniFileTests_" + Guid.NewGuid().ToString("N") + ".ini";
         // Expected folder is the common data folder plus the process name up to its first dot, so
         // a process named "a.b" gives "a".
         string sExpectedDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                            Process.GetCurrentProcess().ProcessName.Split('.')[0]);
         string sDataFile = Path.Combine(sExpectedDir, sName);
         string sOldWorkingDir = Environment.CurrentDirectory;
         try
         {
            // A bare name is found through the process-wide working folder, which is why it is
            // restored in finally.
            Environment.CurrentDirectory = sDir;
            File.WriteAllText(sName, "[S]\nk,first\n");

            IniSettings oSettings = new IniSettings(sName);
            Assert.Equal(sExpectedDir, oSettings.ProgramDataDir());
            Assert.Equal("first", oSettings.GetStr("S", "k", null));
            // The file is expected to be copied unchanged into the data folder.
            Assert.Equal("[S]\nk,first\n", File.ReadAllText(sDataFile));

            // A later copy doesn't overwrite the file in the data folder
            File.WriteAllText(sName, "[S]\nk,second\n");
            oSettings.MoveIniFile(sName);
            Assert.Equal("[S]\nk,first\n", File.ReadAllText(sDataFile));
         }
         finally
         {
            Environment.CurrentDirectory = sOldWorkingDir;
            File.Delete(sDataFile);
            // Removes the data folder only when this test left it empty, so other files there
            // stay.
            if (Directory.Exists(sExpectedDir) && Directory.GetFileSystemEntries(sExpectedDir).Length == 0)
            {
               Directory.Delete(sExpectedDir);
            }
         }
      } // end OpenByBareNameCopiesFromWorkingFolderOnce


      [Fact]
      public void TypedValuesReadBackWhatWasSavedOrTheDefault()
      {
         CultureInfo oOldCulture = CultureInfo.CurrentCulture;
         try
         {
            // A decimal comma culture must not change how a double is stored
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            IniSettings oSettings = new IniSettings(Path.Combine(sDir, "typed.ini"));
            oSettings.SaveStr("S", "s", "text");
            oSettings.SaveBool("S", "b", true);
            oSettings.SaveInt("S", "i", 42);
            oSettings.SaveDouble("S", "d", 2.75);

            Assert.Equal("text", oSettings.GetStr("S", "s", "none"));
            Assert.True(oSettings.GetBool("S", "b", false));
            Assert.Equal(42, oSettings.GetInt("S", "i", 0));
            Assert.Equal(2.75, oSettings.GetDouble("S", "d", 0));
            // Under de-DE, 2.75 would format as "2,75"; the stored text must still use a dot.
            Assert.Equal("2.75", oSettings.GetStr("S", "d", null));

            // Each typed getter returns its caller's default when the key is absent.
            Assert.Equal("none", oSettings.GetStr("S", "absent", "none"));
            Assert.True(oSettings.GetBool("S", "absent", true));
            Assert.Equal(7, oSettings.GetInt("S", "absent", 7));
            Assert.Equal(1.5, oSettings.GetDouble("S", "absent", 1.5));

            // Saving an existing key replaces its value rather than adding a second one.
            oSettings.SaveInt("S", "i", 43);
            Assert.Equal(43, oSettings.GetInt("S", "i", 0));
         }
         finally
         {
            CultureInfo.CurrentCulture = oOldCulture;
         }
      } // end TypedValuesReadBackWhatWasSavedOrTheDefault


      [Fact]
      public void InvalidIdentifiersThrowAndStoreNothing()
      {
         IniSettings oSettings = new IniSettings(Path.Combine(sDir, "invalid.ini"));

         // Assert.Throws needs the exact type Exception, not a subclass; '|' makes the section
         // name invalid.
         Exception oErr = Assert.Throws<Exception>(() => oSettings.SaveStr("a|b", "k", "v"));
         Assert.Equal("Invalid section identifier: a|b", oErr.Message);
         oErr = Assert.Throws<Exception>(() => oSettings.SaveStr("S", "", "v"));
         Assert.Equal("Invalid key identifier: ", oErr.Message);

         // A rejected save must leave no entry behind.
         Assert.False(oSettings.IsPresent("a|b", "k"));
         Assert.False(oSettings.IsPresent("S", ""));
      } // end InvalidIdentifiersThrowAndStoreNothing


      [Fact]
      public void PersistWritesEachSectionOnceAndReadsBack()
      {
         string sFile = Path.Combine(sDir, "persist.ini");
         File.WriteAllText(sFile, "Top,1\n[B]\nz,3\n");
         IniSettings oSettings = new IniSettings(sFile);
         oSettings.SaveStr("A", "y", "2");
         oSettings.SaveStr("A", "x", "1,5");
         oSettings.Persist();
         // Expected order: empty-section keys first with no header, then sections by name and keys
         // by name, so x precedes y although y was saved first; "1,5" survives because only the
         // first comma separates.
         Assert.Equal(new[] { "Top,1", "[A]", "x,1,5", "y,2", "[B]", "z,3" }, File.ReadAllLines(sFile));

         // A section that sorts before the empty one makes Persist write "[]" ahead of "Top"
         oSettings.SaveStr("_C", "w", "4");
         oSettings.Persist();
         // Reopening shows the "[]" header reads back as the same empty section as keys before any
         // header.
         oSettings = new IniSettings(sFile);
         Assert.Equal("1", oSettings.GetStr("", "Top", null));
         Assert.Equal("1,5", oSettings.GetStr("A", "x", null));
         Assert.Equal("2", oSettings.GetStr("A", "y", null));
         Assert.Equal("3", oSettings.GetStr("B", "z", null));
         Assert.Equal("4", oSettings.GetStr("_C", "w", null));
      } // end PersistWritesEachSectionOnceAndReadsBack


      [Fact]
      public void DeleteRemovesOnlyWhatIsNamed()
      {
         IniSettings oSettings = new IniSettings(Path.Combine(sDir, "delete.ini"));
         oSettings.SaveStr("A", "k", "1");
         oSettings.SaveStr("AB", "k", "2");
         oSettings.SaveStr("AB", "m", "3");

         // Deletion matches the whole name, so "AB" survives deleting "A".
         oSettings.DeleteSection("A");
         Assert.False(oSettings.IsPresent("A", "k"));
         Assert.True(oSettings.IsPresent("AB", "k"));

         oSettings.DeleteKey("AB", "k");
         // Deleting a key that is already gone must not throw.
         oSettings.DeleteKey("AB", "k");
         Assert.False(oSettings.IsPresent("AB", "k"));
         Assert.True(oSettings.IsPresent("AB", "m"));
      } // end DeleteRemovesOnlyWhatIsNamed
   }
}
