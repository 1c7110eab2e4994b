/*
 * Reads and writes the application's isolated storage in two ways: whole objects serialized with
 * DataContractSerializer under a single file name, and raw byte arrays under a
 * "directory/filename" path. Each save deletes any existing file and writes a new one. Each read
 * checks for existence first and returns default(T) or null when nothing is stored. In every
 * method except ElementExists, IsolatedStorageException is caught, shown in a message box and
 * swallowed, so callers cannot tell a failed save from a successful one. Other exception types are
 * not caught.
 */
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Windows;

namespace Lanlelor.MS.WP7.Core.Helpers
{
    public static class IOStorageHelper
    {
        /// <summary>
        /// Replaces whatever is stored under isoFileName with the serialized form of obj.
        /// </summary>
        public static void SaveData<T>(string isoFileName, T obj)
        {
            try
            {
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Delete the existing file if it exists.  
                    if (isoStore.FileExists(isoFileName))
                    {
                        // Removing the old file first means the stored content is only what this
                        // call writes.
                        isoStore.DeleteFile(isoFileName);
                    }

                    // Create the file.  
                    using (IsolatedStorageFileStream OutFile = isoStore.CreateFile(isoFileName))
                    {
                        // The serializer is built for T, so the data must be read back through
                        // ReadData with the same T or with a type that has a matching data
                        // contract.
                        DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                        serializer.WriteObject(OutFile, obj);
                    }
                }
            }
            catch (IsolatedStorageException ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns default(T) (null for reference types) when the file is missing or an isolated
        /// storage error occurs; a SerializationException from unreadable content is not caught
        /// here.
        /// </summary>
        public static T ReadData<T>(string isoFileName)
        {
            try
            {
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isoStore.FileExists(isoFileName))
                    {
                        using (IsolatedStorageFileStream InFile = isoStore.OpenFile(isoFileName, System.IO.FileMode.Open))
                        {
                            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                            // The early return from inside both using blocks still disposes the
                            // stream and the store.
                            return (T)serializer.ReadObject(InFile);
                        }
                    }
                }
            }
            catch (IsolatedStorageException ex)
            {
                MessageBox.Show(ex.Message);
            }

            // Reached only when the file does not exist or an IsolatedStorageException was caught.
            return default(T);
        }

        /// <summary>
        /// Creates the directory on demand, so the caller does not need to prepare it; a null data
        /// array throws at data.Length, and that exception is not caught.
        /// </summary>
        public static void SaveFile(string directory, string filename, byte[] data)
        {
            try
            {
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!isoStore.DirectoryExists(directory))
                    {
                        isoStore.CreateDirectory(directory);
                    }

                    // For example, directory "images" and filename "a.png" give "images/a.png".
                    // ReadFile and ElementExists(directory, filename) build the same path.
                    string isoFile = string.Format("{0}/{1}", directory, filename);
                    
                    // Delete the existing file if it exists.  
                    if (isoStore.FileExists(isoFile))
                    {
                        isoStore.DeleteFile(isoFile);
                    }

                    // Create the file.  
                    using (IsolatedStorageFileStream outFile = isoStore.CreateFile(isoFile))
                    {
                        outFile.Write(data, 0, data.Length);
                        outFile.Close();
                    }
                }
            }
            catch (IsolatedStorageException ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the whole file as a byte array, or null if the directory or file is missing or
        /// an isolated storage error occurs.
        /// </summary>
        public static byte[] ReadFile(string directory, string filename)
        {
            try
            {
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string isoFile = string.Format("{0}/{1}", directory, filename);
                    
                    if (!isoStore.DirectoryExists(directory) ||
                        !isoStore.FileExists(isoFile))
                    {
                        return null;
                    }

                    using (IsolatedStorageFileStream inFile = isoStore.OpenFile(isoFile, System.IO.FileMode.Open))
                    {
                        // The buffer is sized to the full file length, and the whole length is
                        // requested in one Read call.
                        byte[] arr = new byte[inFile.Length];
                        inFile.Read(arr, 0, (int)inFile.Length);
                        inFile.Close();
                        return arr;
                    }
                }
            }
            catch (IsolatedStorageException ex)
            {
                MessageBox.Show(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Checks files only, not directories. This method has no try/catch, so isolated storage
        /// exceptions reach the caller.
        /// </summary>
        public static bool ElementExists(string filename)
        {
            using (IsolatedStorageFile isoStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isoStorage.FileExists(filename))
                {
                    return true;
                }
               
            }
            return false;
        }

        public static bool ElementExists(string directory, string filename)
        {
            // Joins the parts with "/" in the same way SaveFile does, so it finds the files that
            // SaveFile writes.
            return ElementExists(string.Format("{0}/{1}", directory, filename));

        }
    }
}
