using System;
using System.IO;
using System.Runtime.CompilerServices;
using NetLoc;
using Paratext.Data;
using Paratext.Data.Archiving;
using Paratext.Data.FileTypes;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.RegistryServerAccess;
using Paratext.Data.Repository;
using Paratext.Data.Users;
using SIL.IO;

namespace SharedNonPortable
{
	/// <summary>
    /// Installs a small dictionary resource project
    /// </summary>
    public class InstallableDictionary : InstallableResource
    {
	    public InstallableDictionary(string fullPath, IProjectDeleter projectDeleter, IMigrationOperations migrationOperations, IZippedResourcePasswordProvider passwordProvider)
	        : base (fullPath, projectDeleter, migrationOperations, passwordProvider)
	    {
	    }

	    /// <summary>
	    /// Order: ensure a writable folder, then keep or replace the existing project, check and
	    /// copy the .p8z, migrate, extract fonts, and register. Returns false if the resource check
	    /// or the migration fails. Returns true only when at least one .font file was found. Errors
	    /// after the copy delete the copied .p8z and rethrow.
	    /// </summary>
	    public override bool Install()
        {
            string dictsDir = ScrTextCollection.DictionariesDirectory;
            FileUtils.CreateFolderWithException(dictsDir);
            if (!FileUtils.FolderIsWritable(dictsDir))
            {
                // If the dir is not writable (and isn't there inParatextU) you could be having issues with administrative rights (which Windows warns you about, but still let's you proceed with!!)
                throw new Exception(string.Format(Localizer.Str("Cannot write to folder:") + " {0}.\n" +
                                                  Localizer.Str("Do you have access rights to it?"), dictsDir));
            }

            // An explicitly supplied existing project wins over a lookup by name.
            var dictionaryScrText = ExistingScrText ?? ScrTextCollection.Find(Name);
            var migrationPerformed = false;

            if (dictionaryScrText != null)
            {
                if (dictionaryScrText.Name != Name)
                {
                    // Changed version of this dictionary has been produced with a new short name. Remove old.
                    _projectDeleter.DeleteProject(dictionaryScrText);
                    dictionaryScrText = null;
                }
                else
                {
                    dictionaryScrText.SetFileManager(null); // Preparing to overwrite it.
                    // A kept project is cleaned up differently on failure: it is removed from the
                    // collection rather than only disposed. On success it is reloaded rather than
                    // added.
                    migrationPerformed = true;
                }
            }

            var anyFilesExtracted = false;

            var p8zFile = Name + ".p8z";
            var projectFileName = Path.Combine(dictsDir, p8zFile);
            var sourceProjectFileName = Path.Combine(sourceDirectory, p8zFile);

            // The check runs before the copy, so a failed check leaves the installed .p8z
            // untouched.
            if (!ResourceScrText.CheckResource(sourceProjectFileName, projectFileName, _passwordProvider))
                return false;

            // The final true allows overwriting an installed copy of the same name.
            FileUtils.CopyFileWithException(sourceProjectFileName, projectFileName, true);

            if (dictionaryScrText == null)
            {
                dictionaryScrText = new ResourceScrText(Name, RegistrationInfo.DefaultUser, _passwordProvider);
            }

            try
            {
                if (_migrationOperations.MigrateProjectIfNeeded(dictionaryScrText) != UnsupportedReason.Supported)
                {
                    // Don't wipe out an existing dictionary that's meant to be updated after the next version upgrade!
                    if (migrationPerformed)
                        ScrTextCollection.Remove(dictionaryScrText, true);
                    else
                        dictionaryScrText.Dispose();

                    RobustFile.Delete(projectFileName); // We can't use it, anyway
                    return false;
                }

                dictionaryScrText.SetBooksPresent(null);

                // Extract font files as .ttf files
                foreach (var rdwFilename in dictionaryScrText.FileManager.ProjectFiles("*.font"))
                {
                    // Set before the name check, so a .font entry with an empty name still counts
                    // as extracted.
                    anyFilesExtracted = true;
                    // Only ".font" is stripped: "Foo.ttf.font" is written as "Foo.ttf" in the
                    // dictionaries folder.
                    var fontFileName = Path.GetFileNameWithoutExtension(rdwFilename);
                    if (!string.IsNullOrEmpty(fontFileName))
                    {
                        var fileToWrite = Path.Combine(dictsDir, fontFileName);

                        using (var reader = dictionaryScrText.FileManager.OpenFileForByteRead(rdwFilename))
                        {
                            // FileMode.Create replaces any earlier copy of the font file.
                            using (var writer = File.Open(fileToWrite, FileMode.Create, FileAccess.Write))
                            {
                                byte[] fileData;
                                // Copies in 10240-byte blocks, and a shorter block ends the loop.
                                // A file of exactly 20480 bytes ends after a third, zero-length
                                // read.
                                do
                                {
                                    fileData = reader.ReadBytes(10240);
                                    writer.Write(fileData, 0, fileData.Length);
                                } while (fileData.Length == 10240);
                            }
                        }
                    }

                }
            }
            catch (System.Exception)
            {
                // Same cleanup as the unsupported-migration branch, then the exception goes to the
                // caller.
                if (migrationPerformed)
                    ScrTextCollection.Remove(dictionaryScrText, true);
                else
                    dictionaryScrText.Dispose();
                RobustFile.Delete(projectFileName); // If p8z failed to open, it is corrupt and we can't use it.
                throw;
            }

            if (migrationPerformed)
                dictionaryScrText.Reload();
            else
                ScrTextCollection.Add(dictionaryScrText);

            return anyFilesExtracted;
        }

    }
}
