/*
 * Installs or removes a fixed external-application entry in an .ini file, taking the assembly path
 * (or a "remove" argument) first and the .ini path second. The file is read whole into one string
 * with line ends reduced to "\n", so every offset calculation counts one character per line break.
 * Entries are numbered EAName1..EADescription9 blocks under the section header, and EACount is
 * recomputed after each edit. The old file is then copied to a .bak file, deleted and rewritten,
 * and its saved access rules are reapplied with read access added for every user.
 */
namespace RevitIniExternalApplication {
    class RevitIniExternalApplication {
        public static void Main(string[] args) {
            try {
                string iniPath = null;

                string section = "[ExternalApplications]";
                string className = "Revit.SDK.IXRARIX.Toolbar.CreateToolbar";
                string eaName = "IXRARIX VE-Ware and VE Toolkits";
                string eaDescription = "Provides access to IXRARIX VE-Ware and VE Toolkits";

                // The first argument is either the assembly path to register or a value containing
                // "remove". The second is the .ini path, so with fewer than two arguments iniPath
                // stays null and the existence check below throws.
                if (args.Length >= 2)
                {
                    iniPath = args[1];
                    // For an x64 assembly, the path is moved to the 64-bit program directory by
                    // cutting the 6-character " (x86)", e.g. "C:\Program Files (x86)\App\a.ini"
                    // becomes "C:\Program Files\App\a.ini".
                    if (args[0].IndexOf("x64") > 0 && iniPath.IndexOf(" (x86)") > 0)
                    {
                        // remove location string for 32-bit programs, to get location within x64 program directory
                        iniPath = iniPath.Remove(iniPath.IndexOf(" (x86)"), 6);
                    }
                }

                // if no ini path was supplied as 2nd parameter or specified file cannot be found
                if (iniPath == null || !System.IO.File.Exists(iniPath))
                {
                    // The exception is caught by the handler at the end, which prints it and also
                    // sets the exit code to 1.
                    System.Environment.ExitCode = 1;
                    throw new System.IO.FileNotFoundException(
                        ".ini file was not supplied as 2nd parameter or does not exist at supplied location");
                }

                // read into iniContents
                System.IO.StreamReader reader = System.IO.File.OpenText(iniPath);
                // Windows line ends are turned into single "\n" characters here and restored on
                // writing.
                string iniContents = reader.ReadToEnd().Replace(System.Environment.NewLine, "\n");
                reader.Dispose();

                // find existing IXRARIX toolbar/ribbonbar entries
                int sectionlocation = iniContents.IndexOf(section);

                //-install or remove entry into .ini
                if (!args[0].Contains("remove")) //-install
                {
                    string ixrarixAssemblyFilename = args[0];
                    // An assembly file name containing "Ribbon" (not at position 0) selects the
                    // ribbon class instead of the toolbar class.
                    if (ixrarixAssemblyFilename.IndexOf("Ribbon") > 0)
                    {
                        className = "Revit.SDK.IXRARIX.Ribbonbar.CreateRibbonbar";
                    }
                    // Every key ends in "1=", so the suffix can be renumbered later by text
                    // replacement.
                    string addition = "EAName1=" + eaName + "\nEAClassName1=" + className + "\nEAAssembly1=" + ixrarixAssemblyFilename + "\nEADescription1=" + eaDescription + "\n";

                    if (sectionlocation < 0) // external applications are not present in .ini 
                    {
                        // With no section header, the header, a count of 1 and the entry are
                        // appended to the end of the file.
                        iniContents += (section + "\nEACount=1\n" + addition);
                    }
                    else // external applications already exist
                    {
                        // find Ext. App count entry, if exists
                        int eacountlocation = iniContents.IndexOf("EACount", sectionlocation);
                        if (eacountlocation < 0) // count entry does not exist
                        {
                            // The header exists but no EACount follows it, so the count and the
                            // entry are inserted directly after the header.
                            iniContents = iniContents.Replace(section, section + "\nEACount=1\n" + addition);
                        }
                        else // count entry exists
                        {
                            // remove old IXRARIX toolbar/ribbonbar entries, if exist
                            int ixrarixExtAppLineStart = iniContents.IndexOf(eaName, sectionlocation);
                            if (ixrarixExtAppLineStart > 0)
                            {
                                // Backs up over the 8 characters of "EAName1=" to reach the start
                                // of the entry's first key.
                                int ixrarixExtAppAssemblyPropertyStart = ixrarixExtAppLineStart - 8;
                                // Adds the 12 characters of "EAAssembly1=" to reach the path
                                // value, which runs to the next "\n".
                                int ixrarixExtAppAssemblyPathStart = iniContents.IndexOf("EAAssembly", ixrarixExtAppAssemblyPropertyStart) + 12;
                                string ixrarixExtAppAssemblyPath = iniContents.Substring(ixrarixExtAppAssemblyPathStart,
                                    iniContents.IndexOf("\n", ixrarixExtAppAssemblyPathStart) - ixrarixExtAppAssemblyPathStart);
                                // An earlier copy of this entry is dropped only when the assembly
                                // it names no longer exists on disk.
                                if (ixrarixExtAppAssemblyPropertyStart > 0
                                      && !System.IO.File.Exists(ixrarixExtAppAssemblyPath))
                                {
                                    // Four line ends after the name value is the end of the
                                    // EADescription line. The removal includes that "\n".
                                    for (int lines = 0; lines != 4; ++lines)
                                    {
                                        ixrarixExtAppLineStart = iniContents.IndexOf("\n", ixrarixExtAppLineStart + 1);
                                    }
                                    iniContents = iniContents.Remove(ixrarixExtAppAssemblyPropertyStart, ixrarixExtAppLineStart - ixrarixExtAppAssemblyPropertyStart + 1);
                                }
                            }

                            //update Ext. App count
                            int extappcount = 1;
                            // The count starts at 1 for the entry being added and adds one for
                            // each suffix 1 to 9 found after the header, e.g. entries 1 and 2 give
                            // 3.
                            for (int extapp = 1; extapp < 10; ++extapp)
                            {
                                if (iniContents.IndexOf("EAAssembly" + extapp, sectionlocation) > 0)
                                {
                                    extappcount++;
                                }
                            }

                            int eacountlocationEnd = iniContents.IndexOf("\n", eacountlocation + 1);
                            // Appending "\n" gives the last line an end, so the substring below
                            // always has a definite length.
                            if (eacountlocationEnd < 0) // count entry is the last line and has no line end
                            {
                                iniContents += "\n";
                                eacountlocationEnd = iniContents.Length - 1;
                            }
                            string origEACountLine = iniContents.Substring(eacountlocation, eacountlocationEnd - eacountlocation);
                            // The whole old "EACount=..." line text is substituted with the new
                            // count.
                            iniContents = iniContents.Replace(origEACountLine, "EACount=" + extappcount);

                            // update extension application number suffix
                            if (iniContents.IndexOf("EAAssembly" + extappcount, sectionlocation) < 0) // number doesn't already exist
                            {
                                // Renames every "1=" in the new entry, e.g. "EAName1=" becomes
                                // "EAName3=" when the count is 3.
                                addition = addition.Replace("1=", extappcount + "=");
                            }
                            else // number already existed, remove empty entries
                            {
                                // Finds the first unused suffix, e.g. with 1, 2 and 4 present it
                                // stops at 3.
                                int removalSuffix = 1;
                                while (iniContents.IndexOf("EAAssembly" + removalSuffix, sectionlocation) > 0)
                                {
                                    removalSuffix++;
                                }
                                if (extappcount > 1)
                                {
                                    addition = addition.Replace("1=", removalSuffix + "=");
                                }
                            }

                            // The new entry goes in front of the next section header after
                            // EACount. If none follows, it goes at the end of the file.
                            int extappstart = iniContents.IndexOf("[", eacountlocation + 1); // section after all EXTERNAL APPLICATION entries
                            if (extappstart < 0)
                            {
                                iniContents += addition;
                            }
                            else
                            {
                                iniContents = iniContents.Insert(extappstart, addition);
                            }
                        }
                    }
                }
                else //-remove
                {
                    if (sectionlocation >= 0) // toolbar/ribbonbar entries are present
                    {
                        // When the name is not found this is -1, so the first-property offset
                        // below is negative and nothing is removed.
                        int removalLineStart = iniContents.IndexOf(eaName, sectionlocation); // "IXRARIX VE Toolbar" or similar 
                        int removalLineFirstProperty = removalLineStart - 8; // "EAName" property
                        if (removalLineFirstProperty > 0)
                        {
                            // The character just before "=" is the entry's digit, e.g. "EAName3="
                            // gives 3.
                            int removedNumber = iniContents[removalLineStart - 2] - '0';
                            for (int lines = 0; lines != 4; ++lines)
                            {
                                removalLineStart = iniContents.IndexOf("\n", removalLineStart + 1);
                            }
                            iniContents = iniContents.Remove(removalLineFirstProperty, removalLineStart - removalLineFirstProperty + 1);

                            // the entries after the removed one move down a number, so none lies beyond the count
                            for (int extapp = removedNumber + 1; extapp < 10; ++extapp)
                            {
                                foreach (string property in new string[] { "EAName", "EAClassName", "EAAssembly", "EADescription" })
                                {
                                    iniContents = iniContents.Replace(property + extapp + "=", property + (extapp - 1) + "=");
                                }
                            }
                        }

                        //update Ext. App count
                        int suffix = 1;
                        // The count starts at 0 here because nothing is being added.
                        int extappcount = 0;
                        while (suffix < 10)
                        {
                            if (iniContents.IndexOf("EAAssembly" + suffix, sectionlocation) > 0)
                            {
                                extappcount++;
                            }
                            suffix++;
                        }

                        // This assumes an EACount line exists after the header.
                        int countLocationStart = iniContents.IndexOf("EACount=", sectionlocation);
                        int countLocationEnd = iniContents.IndexOf("\n", countLocationStart + 1);
                        if (countLocationEnd < 0) // count entry is the last line and has no line end
                        {
                            iniContents += "\n";
                            countLocationEnd = iniContents.Length - 1;
                        }
                        // get old external application count line
                        string origEACountLine = iniContents.Substring(countLocationStart, countLocationEnd - countLocationStart);
                        // replace original line with updated line
                        iniContents = iniContents.Replace(origEACountLine, "EACount=" + extappcount);
                    }
                }

                // read in file permissions, remove old file
                System.Security.AccessControl.FileSecurity fileSec = System.IO.File.GetAccessControl(iniPath);
                // The previous contents are kept in a .bak file, which overwrites any older
                // backup, before the original is deleted.
                System.IO.File.Copy(iniPath, iniPath + ".bak", true);
                System.IO.File.Delete(iniPath);

                // write out to file
                System.IO.StreamWriter sw = new System.IO.StreamWriter(iniPath);
                // "\n" is expanded back to the platform line end so the file keeps its original
                // line-end style.
                sw.Write(iniContents.Replace("\n", System.Environment.NewLine));
                sw.Flush();
                sw.Dispose();

                // allow all users to read file
                System.Security.Principal.SecurityIdentifier securityId = new System.Security.Principal.SecurityIdentifier(
                    System.Security.Principal.WellKnownSidType.WorldSid, null);
                // WorldSid is the well-known everyone group. It is translated to a
                // SecurityIdentifier to use as the rule's identity.
                System.Security.Principal.IdentityReference fileAccessId = securityId.Translate(typeof(System.Security.Principal.SecurityIdentifier));
                fileSec.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(fileAccessId,
                    System.Security.AccessControl.FileSystemRights.ReadAndExecute,
                    System.Security.AccessControl.AccessControlType.Allow));
                // The access rules read before the delete, plus the new read-and-execute rule, are
                // written onto the recreated file.
                System.IO.File.SetAccessControl(iniPath, fileSec);
            }
            catch (System.Exception ex)
            {
                // Any failure, including a missing .ini, is printed and reported through exit code
                // 1 rather than rethrown.
                System.Console.WriteLine(ex.ToString());
                System.Environment.ExitCode = 1;
            }
        }
    }
}
