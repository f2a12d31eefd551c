/*
 * Provides text and file-system helpers: converting camel-case text to spaced words, checking file
 * names and directories, picking names that don't collide, and writing text to disk. The two
 * validators return false with a human-readable reason in their out parameter instead of throwing.
 * The unique-name creators run those validators, throw ArgumentException on failure, and then pass
 * the names already in the directory to GetUniqueName. SaveToFile runs the same checks in order,
 * then extension normalization, optional unique naming and the write, and reports either the error
 * or the written path through message. The class holds no state, but every directory check and
 * listing reads the disk at call time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace CallaNex.Extensions
{
    public static class Data
    {
        /// <summary>
        /// Builds the result one character at a time and puts a space before a capital that starts
        /// a new word, so "MaxHeightValue" gives "Max height value". A run of capitals is treated
        /// as one word and only its first letter is changed: "ParseXMLFile" gives "Parse xMLFile".
        /// </summary>
        public static string ToWordsFromCamelCase(this string text, bool makeLowerCase = true)
        {
            StringBuilder result = new StringBuilder();

            // True while the previous appended character was a capital, so that later capitals in
            // the same run are appended with no space.
            bool previousIsUppercase = false;
            foreach (char letter in text)
            {
                // The length check keeps the first character as it is: it gets no leading space
                // and is not lowercased, even when it is a capital.
                if (result.Length > 0 && Char.IsUpper(letter))
                {
                    if (!previousIsUppercase)
                    {
                        result.Append(" ");
                        if (makeLowerCase)
                            result.Append(Char.ToLower(letter));
                        else
                            result.Append(letter);
                        previousIsUppercase = true;
                    }
                    else
                    {
                        result.Append(letter);
                    }
                }
                else
                {
                    // Any non-capital ends a run of capitals, so the next capital starts a new
                    // word again.
                    previousIsUppercase = false;
                    result.Append(letter);
                }

            }

            return result.ToString();
        }
        /// <summary>
        /// Validates whether the file name provided is valid.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="whyNot"></param>
        /// <returns></returns>
        public static bool IsFileNameCorrect(string fileName, out string whyNot)
        {
            // The out value must be set on every path, so a valid name returns an empty reason.
            whyNot = "";
            if (string.IsNullOrWhiteSpace(fileName))
            {
                whyNot = "Name not provided.";
                return false;
            }
            else if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
            {
                // Collects every offending character in the order it appears, repeats included;
                // for example "a?b?" reports "??".
                string invalidChars = new string((from c in fileName where Path.GetInvalidFileNameChars().Any(invalid => invalid == c) select c).ToArray());
                whyNot = "Name contains invalid characters: " + invalidChars;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates whether the directory provided is valid.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="whyNot"></param>
        /// <returns></returns>
        public static bool IsDirectoryCorrect(string directory, out string whyNot)
        {
            whyNot = "";
            // The blank check comes first, so IndexOfAny is never called on a null directory.
            if (string.IsNullOrWhiteSpace(directory))
            {
                whyNot = "Directory not provided.";
                return false;
            }
            else if (directory.IndexOfAny(Path.GetInvalidPathChars()) > -1)
            {
                string invalidChars = new string((from c in directory where Path.GetInvalidPathChars().Any(invalid => invalid == c) select c).ToArray());
                whyNot = "Directory contains invalid characters: " + invalidChars;
                return false;
            }
            else if (!Directory.Exists(directory))
            {
                whyNot = "Directory does not exist – use only existing directories.";
                return false;
            }

            return true;
        }

        private static string GetUniqueName(string name, string[] existingNames, int minimumNumberOfDigits)
        {
            // Names are compared exactly and case-sensitively, so "Plan" does not block "plan".
            if (!existingNames.Any(n => n == name))
                return name;

            bool isUnique = false;
            string uniqueName = string.Copy(name);
            int runner = 1;
            while (!isUnique)
            {
                // The counter starts at 1 and is zero-padded to at least minimumNumberOfDigits;
                // with "plan" and "plan_0001" taken and 4 digits, the loop tries "plan_0001" and
                // then returns "plan_0002".
                uniqueName = name + "_" + runner.ToString("D" + minimumNumberOfDigits);
                if (existingNames.Any(n => n == uniqueName))
                    runner++;
                else
                    isUnique = true;
            }

            return uniqueName;
        }

        /// <summary>
        /// Create a unique file name starting from the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="directory"></param>
        /// <param name="minimumNumberOfDigits"></param>
        /// <returns></returns>
        public static string CreateUniqueFileName(string name, string directory, int minimumNumberOfDigits = 4)
        {
            string message;
            if (!IsFileNameCorrect(name, out message))
                throw new ArgumentException(message, nameof(name));
            if (!IsDirectoryCorrect(directory, out message))
                throw new ArgumentException(message, nameof(directory));
            // Values below 1 are raised to 1, so the suffix always has at least one digit.
            if (minimumNumberOfDigits < 1)
                minimumNumberOfDigits = 1;

            // Extensions are dropped before comparing, so an existing "plan.txt" or "plan.csv"
            // both make "plan" count as taken.
            string[] existingFileNames = Directory.GetFiles(directory).Select(file => Path.GetFileNameWithoutExtension(file)).ToArray();
            return GetUniqueName(name, existingFileNames, minimumNumberOfDigits);
        }

        /// <summary>
        /// Create a unique folder name starting from the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="directory"></param>
        /// <param name="minimumNumberOfDigits"></param>
        /// <returns></returns>
        public static string CreateUniqueFolderName(string name, string directory, int minimumNumberOfDigits = 4)
        {
            string message;
            // The folder name is checked with the file-name character rules, not the path rules.
            if (!IsFileNameCorrect(name, out message))
                throw new ArgumentException(message, nameof(name));
            if (!IsDirectoryCorrect(directory, out message))
                throw new ArgumentException(message, nameof(directory));
            if (minimumNumberOfDigits < 1)
                minimumNumberOfDigits = 1;

            // Path.GetFileName returns the last segment of each subdirectory path, which is the
            // bare folder name.
            string[] existingFolderNames = Directory.GetDirectories(directory).Select(folder => Path.GetFileName(folder)).ToArray();
            return GetUniqueName(name, existingFolderNames, minimumNumberOfDigits);
        }

        public static bool SaveToFile(string content, string directory, string fileName, string extension, out string message, bool allowOverwriting = true)
        {
            // Checks run in a fixed order (content, directory, file name, extension), and the
            // first failure's reason is left in message.
            if (content == null)
            {
                message = "Content cannot be null.";
                return false;
            }
            if (!Extensions.Data.IsDirectoryCorrect(directory, out message))
                return false;
            if (!Extensions.Data.IsFileNameCorrect(fileName, out message))
                return false;
            string normalizedExtension;
            if (!TryNormalizeExtension(extension, out normalizedExtension))
            {
                message = "Invalid file extension: " + extension;
                return false;
            }

            // Uniqueness ignores extensions and uses three digits: with "report.txt" present,
            // saving "report" as ".csv" still writes "report_001.csv".
            if (!allowOverwriting)
                fileName = CreateUniqueFileName(fileName, directory, 3);

            string path = Path.Combine(directory, fileName + normalizedExtension);

            try
            {
                // Passing false for append replaces any existing file at the path.
                using (StreamWriter writer = new StreamWriter(path, false))
                {
                    writer.Write(content);
                }
            }
            catch(Exception ex)
            {
                // Any exception from opening or writing is turned into a false result, with its
                // text in message.
                message = "Error writing file: " + ex.Message;
                return false;
            }

            // On success message holds the full written path rather than an error text.
            message = path;
            return true;
        }

// pomozna metoda
private static bool TryNormalizeExtension(string extension, out string normalizedExtension)
{
    // The out value is null whenever the method returns false.
    normalizedExtension = null;

    if (string.IsNullOrWhiteSpace(extension))
        return false;

    // The extension is lowercased and trimmed before the dot is added, so "  TXT" and ".Txt" both
    // become ".txt".
    extension = extension.ToLowerInvariant().Trim();

    string ext = extension.StartsWith(".") ? extension : "." + extension;

    // The check runs on the dotted form, so separators or other characters not allowed in file
    // names are rejected.
    if (ext.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        return false;

    normalizedExtension = ext;
    return true;
}
    }

    
}
