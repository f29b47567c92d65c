/*
 * Appends timestamped error lines to a text file, either the path stored on the object or one
 * passed with each call. Null text writes nothing.
 */
using System;
using System.IO;
namespace IxraBex
{
    class ErrorHandler
    {
        /// <summary>
        /// The parameterless constructor leaves this empty, and StreamWriter rejects an empty path,
        /// so set it before calling the one-argument LogError.
        /// </summary>
        public string _filename = "";
        public ErrorHandler()
        {
        }
        public ErrorHandler(string filename)
        {
            _filename = filename;
        }

        public void LogError(string ErrorText)
        {
            if (ErrorText != null)

                using (StreamWriter Writer = new StreamWriter(_filename, true))
                {
                    Writer.WriteLine(DateTime.Now.ToString() +" "+ "NorraRiaRegistration: " + ErrorText);
                    Writer.Close();
                }
        }
        public void LogError(string ErrorFile, string ErrorText)
        {
            if (ErrorText != null)
            {
                using (StreamWriter Writer = new StreamWriter(ErrorFile, true))
                {
                    Writer.WriteLine(DateTime.Now.ToString() + " " + ErrorText);
                }
            }
        }
    }
}
