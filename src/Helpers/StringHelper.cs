using System;
using System.IO;

namespace _Common.Survey.Helpers
{
    /// <summary>
    /// Summary description for StringHelper.
    /// </summary>
    public class StringHelper
    {
        public StringHelper()
        {
        }
        /// <summary>
        /// Comparison ignores case and does not trim. Root and extension are matched separately,
        /// each allowing wildcards. filename must not be null unless compareTo is null too.
        /// </summary>
        public static bool CompareFilename(string filename, string compareTo)
        {
            if (filename == null && compareTo == null)
            {
                return true;
            }
            if (compareTo == null)
            {
                return false;
            }
            //Set aside the extension
            //  assumptions: filename will not have a wildcard for extension
            string filename_ext = "";
            string filename_root = "";
            // Only the last dot splits: "a.b.txt" gives root "a.b" and extension "txt".
            int pos = filename.LastIndexOf(".");
            if (pos >= 0)
            {
                filename_ext = filename.Substring(pos);
                filename_root = filename.Substring(0, pos);
            }
            else
            {
                filename_root = filename;
            }
            filename_ext = filename_ext.TrimStart(new char[] { '.' });

            string compareTo_root = compareTo;
            string compareTo_ext = "";
            pos = compareTo.LastIndexOf(".");
            if (pos >= 0)
            {
                compareTo_ext = compareTo.Substring(pos);
                compareTo_root = compareTo.Substring(0, pos);
            }
            else
            {
                compareTo_root = compareTo;
            }
            compareTo_ext = compareTo_ext.TrimStart(new char[] { '.' });
            // A pattern like "data*" with no extension matches any extension, so it matches
            // "data1.csv". "data" alone matches only files with no extension.
            if (compareTo_ext.Length <= 0 && compareTo_root.EndsWith("*"))
            {
                compareTo_ext = "*";
            }


            if (StringHelper.Compare(filename_ext, compareTo_ext, false, false, true)
                && StringHelper.Compare(filename_root, compareTo_root, false, false, true))
            {
                return true;
            }
            return false;
        }
        public static bool Compare(string in1, string in2)
        {
            return StringHelper.Compare(in1, in2, true, false, false);
        }
        public static bool Compare(string in1, string in2, bool trim_both)
        {
            return StringHelper.Compare(in1, in2, trim_both, false, false);
        }
        public static bool Compare(string in1, string in2, bool trim_both, bool case_sensitive)
        {
            return StringHelper.Compare(in1, in2, trim_both, case_sensitive, false);
        }
        public static bool Compare(string in1, string in2, bool trim_both, bool case_sensitive, bool use_wildcards)
        {
            if (in1 == null)
            {
                if (in2 == null)
                {
                    return true;
                }
                return false;
            }
            if (in2 == null)
            {
                return false;
            }
            if (trim_both)
            {
                in1 = in1.Trim();
                in2 = in2.Trim();
            }
            if (case_sensitive == false)
            {
                in1 = in1.ToUpper();
                in2 = in2.ToUpper();
            }
            // Wildcards apply only when exactly one side contains '*'. With stars on both sides or
            // neither, the strings must be equal and any star is literal.
            if (use_wildcards)
            {
                //Validate the wildcards - if they exist, only one can be on either side
                int wc1 = in1.IndexOf("*");
                int wc2 = in2.IndexOf("*");
                if (wc1 < 0 && wc2 < 0)
                {
                    use_wildcards = false;
                }
                else if (wc1 >= 0 && wc2 >= 0)
                {
                    use_wildcards = false;
                }
                else
                {
                    // The swap puts the pattern in in1.
                    if (wc2 >= 0)
                    {
                        //flip them around
                        string temp = in1;
                        in1 = in2;
                        in2 = temp;
                    }
                }
            }


            if (use_wildcards == false)
            {
                if (in1 == in2)
                {
                    return true;
                }
                return false;
            }

            if (in1 == "*")
            {
                //If the first is a * (i.e. compareTo = "*")
                //  we match
                return true;
            }

            // "AB*CD*EF" splits into "AB", "CD" and "EF": the text must start with AB, end with
            // EF, and contain all three in that order.
            string[] wild_compare = in1.Split(new char[] { '*' });

            if (!in1.StartsWith("*") && !in2.StartsWith(wild_compare[0]))
            {
                //Make sure the first part is the same
                return false;
            }
            if (!in1.EndsWith("*") && !in2.EndsWith(wild_compare[wild_compare.Length - 1]))
            {
                //Also make sure the last part is the same
                return false;
            }

            int start_pos = 0;
            foreach (string wild_part in wild_compare)
            {
                // Leading, trailing or doubled stars produce empty pieces, which are skipped.
                if (wild_part == null || wild_part.Length <= 0)
                {
                    continue;
                }
                int pos = in2.IndexOf(wild_part, start_pos);
                if (pos < 0)
                {
                    return false;
                }
                // Searching from past the previous piece keeps pieces in order and stops them
                // overlapping, so "A*A" does not match "A".
                start_pos = pos + wild_part.Length;
            }

            return true;
        }
        /// <summary>
        /// Truncates a given full path
        /// </summary>
        /// <param name="full_path">The full path to truncate</param>
        /// <param name="max_chars">The max chars to allow in the return string</param>
        /// <returns></returns>
        /// <remarks>
        /// This will truncate (remove) an inner portion of a full path and replace it with three dots [...] 
        /// This is particularly handy when we are to display the full path of a file on a smallish screen.
        /// The function will keep both the filename and the drive letter portion of the path intact.
        /// The limitation to the function is that it will not truncate the path so that it is less than the length of the 
        /// two values put together.
        /// </remarks>
        public static string TruncatePath(string full_path, int max_chars)
        {
            int i = 0;
            int chars;
            string folder, file;
            string modPath = "";

            // Relative paths are returned unchanged.
            if (System.IO.Path.IsPathRooted(full_path))
            {
                //Get the file name as it will remain in tact
                file = System.IO.Path.GetFileName(full_path);
                //Now get the folder name - we will see if we can truncate this
                folder = System.IO.Path.GetDirectoryName(full_path);
                //chars is the number of characters remaining that we can get from folder for the display
                //  we subtract one for the return "\"
                chars = max_chars - file.Length - 1;
                if (folder.Length > chars)
                {
                    // The search starts four characters back to leave room for the backslash and
                    // "...". If no backslash is found, modPath stays "", and the result is "\" plus
                    // the file name, which can still exceed max_chars.
                    for (i = chars - 4; i >= 0; i--)
                    {
                        if (folder.Substring(i, 1).ToString() == "\\")
                        {
                            modPath = folder.Substring(0, i + 1).ToString() + "...";
                            break;
                        }
                    }
                }
                else
                {
                    modPath = folder;
                }
                modPath += "\\";
                modPath += file;
            }
            else
            {
                modPath = full_path;
            }
            return modPath;
        }
        #region Save and Read Strings to/from a file

        /// <summary>
        /// Creates the file or overwrites an existing one. The string is written as is, with no
        /// trailing newline.
        /// </summary>
        internal static void SaveToFile(string string_to_save, string textfile_fullpath)
        {
            FileInfo TextFile = new FileInfo(textfile_fullpath);

            //Create a new file
            StreamWriter writer = TextFile.CreateText();

            //Write the data
            writer.Write(string_to_save);
            writer.Flush();
            writer.Close();

            writer = null;
            TextFile = null;
        }
        /// <summary>
        /// Appends the string to the text file
        /// </summary>
        /// <param name="string_to_save">The string to save</param>
        /// <param name="textfile_fullpath">The full path to the file</param>
        /// <remarks>
        /// This will append the string with a newline and flush it
        /// </remarks>
        internal static void AppendToFile(string string_to_save, string textfile_fullpath)
        {
            // Creates the file if it is missing. Each call adds a newline after the string.
            FileInfo TextFile = new FileInfo(textfile_fullpath);

            StreamWriter writer = TextFile.AppendText();

            writer.WriteLine(string_to_save);
            writer.Flush();
            writer.Close();

            writer = null;
            TextFile = null;
        }
        /// <summary>
        /// Reads a text file and draws it out to a string
        /// </summary>
        /// <param name="textfile_fullpath">The full path to the file</param>
        /// <returns>The string data of the</returns>
        public static string ReadFromFile(string textfile_fullpath)
        {
            // A missing file throws from OpenText.
            string result = "";
            FileInfo TextFile = new FileInfo(textfile_fullpath);

            StreamReader reader = TextFile.OpenText();

            result = reader.ReadToEnd();
            reader.Close();

            reader = null;
            TextFile = null;
            return result;
        }
        #endregion
    }
}
