using System;
using System.Diagnostics;
using System.IO;
using Microsoft.OBNORA.DataContract;
using System.Globalization;
using Microsoft.OBNORA.Serialization;

namespace Microsoft.OBNORA.ZenLib
{
    /// <summary>
    /// This is a general logger helper that is part of ZenLib
    /// </summary>
    /// <devdoc>
    /// <para>
    /// The behavior of the LogHelper class is summarized below
    /// <list type="bullet">
    /// 	<item>
    /// 		<description>
    /// Create(path) - Create an XML legend at the given file path, with tracing disabled.
    ///         </description>
    /// 	</item>
    /// 	<item>
    /// 		<description>
    /// Create(tool, logDirectory) - logDirectory is handled as directory with exist or create permission.  Create a files in the directory follow pattern:  toolname-machinename-date.xml  Tracing is disabled.
    ///         </description>
    /// 	</item>
    /// 	<item>
    /// 		<description>
    /// Create(tool, logDirectory, tracing) - Create a files in the directory follow pattern:  toolname-machinename-date.xml  Only write the output data, everything written out to Console, to the XML legend if tracing is true, tracing controls the extra information writes to the legend.
    ///         </description>
    /// 	</item>
    /// </list>
    /// </para>
    /// </devdoc>
    public static class LogHelper
    {
        /// <summary>
        /// Boxed flag for whether the log file is open. It starts true, so Print, Trace and
        /// Serialize skip the file until CreateFile has written the header.
        /// </summary>
        static Object isClosed = true;
        /// <summary>
        /// Boxed flag for whether an "items" element is open. Print, Error and Trace write to the
        /// file only while it is false, so entries always sit inside an items element.
        /// </summary>
        static Object itemsClosed = true;
        /// <summary>
        /// Guards the log file. The boxed flags are replaced on each change, so a lock on them
        /// alone does not keep threads apart.
        /// </summary>
        static readonly Object syncRoot = new Object();
        private static bool _tracing = false;
        private static Stream _red = null;
        private static string styleSheetPath = null;

        /// <summary>
        /// Create logger with xml legend
        /// 1. Create an XML legend
        /// 2. Write the output data to the XML legend if tracing is enabled
        /// </summary>
        /// <param name="path">The path to log file, will throw out error if the path is a directory</param>
        private static string CreateFile(string toolName, string path, bool tracing)
        {
            FileStream fs;
            string modifiedPath;
            // Suffix counter used when the generated file name is already taken.
            UInt32 collisionCount;

            lock (syncRoot)
            {
                if (path == null)
                {
                    throw new ArgumentNullException("path");
                }

                // A log still open is ended before the new one replaces it.
                Close();

                modifiedPath = string.Empty;
                fs = null;

                if(!String.IsNullOrEmpty(toolName))
                {
                    //Auto gen file name in folder
                    if(!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    //Create file in path
                    modifiedPath = toolName + "-" + Environment.MachineName +
                        "-" + DateTime.UtcNow.ToString("yy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture);

                    // Suffixes start at 1. The first attempt has no suffix.
                    collisionCount = 0;
                    string tempPath = modifiedPath + ".xml";
                    while (fs == null)
                    {
                        try
                        {
                            // CreateNew fails with IOException if the file exists, so an existing
                            // log is never overwritten on this path.
                            fs = new FileStream(Path.Combine(path, tempPath), FileMode.CreateNew, FileAccess.Write);
                        }
                        catch (IOException) //destination file already exists
                        {
                            // Only a file already there leads to a retry. Any other
                            // IOException, such as access or path errors, is rethrown.
                            if (File.Exists(Path.Combine(path, tempPath)))
                            {
                                // Produces base.xml, then base-1.xml, base-2.xml and so on until
                                // one can be created.
                                tempPath = modifiedPath + "-" + (++collisionCount).ToString(CultureInfo.InvariantCulture) + ".xml";
                                fs = null;
                            }
                            else
                                throw;
                        }
                    }
                }
                else
                {
                    //Create file at the given path
                    fs = new FileStream(path, FileMode.Create, FileAccess.Write);
                }

                // The stream stays open until Close. Every later write goes through it.
                _red = fs;

                // Tracing is fixed per file. A later CreateFile replaces it.
                _tracing = tracing;

                // The stylesheet instruction must come before the root element, so it is written
                // before the RED tag opens.
                emitXSLT(_red);

                // RED is the root element. Close writes its end tag, so the file is well-formed
                // XML only after Close.
                Logger.OpenTag("RED", _red);
                // The version entry is always the first child of RED.
                Logger.WriteEntry("version", (new RED()).Version, _red);
                // Cleared only after the header is written, so no entry can come before the root
                // tag.
                isClosed = false;

                // The returned path includes any collision suffix, so it can differ from the base
                // name.
                if (_red is FileStream)
                    return ((FileStream)_red).Name;
                else
                    return "Compressed Stream";
            }
        }

        /// <summary>
        /// Create logger at the given file path with tracing disabled
        /// </summary>
        /// <param name="path">The path to log file will be used in the logger, will throw out error if path is a directory</param>
        public static void Create(string path)
        {
            // A null tool name sends CreateFile down the fixed-path branch, and that file is
            // overwritten.
            CreateFile(null, path, false);
        }

        /// <summary>
        /// Create logger with xml legend with auto generate file name
        /// 1. Folder name doesn't exist, create the folder
        /// 2. create auto generated file under the folder
        /// 3. Create an XML legend
        /// </summary>
        /// <param name="toolName">The name of the tool used to generate the logger</param>
        /// <param name="logDirectory">The parent direcoty of the logger, will throw out error if logDirectory is none empty file instead of directory or if the file exists in this path</param>
        public static void Create(string toolName, string logDirectory)
        {
            Create(toolName, logDirectory, false);
        }

        /// <summary>
        /// Create logger with xml legend with auto generate file name, tracing may generate more xml legend.  
        /// 1. Folder name doesn't exist, create the folder
        /// 2. create auto generated file under the folder
        /// 3. Create an XML legend
        /// 4. Write the output data to the XML legend if tracing is enabled
        /// </summary>
        /// <param name="toolName">The name of the tool used to generate the logger</param>
        /// <param name="logDirectory">The parent direcoty of the logger, will throw out error if logDirectory is none empty file instead of directory or if the file exists in this path</param>
        /// <param name="tracing">Indication of disable or enable tracing</param>
        /// <returns>Return the generated log file path</returns>
        public static string Create(string toolName, string logDirectory, bool tracing)
        {
            // An empty tool name is rejected here because CreateFile would treat it as a fixed
            // file path rather than a directory.
            if (String.IsNullOrEmpty(toolName))
            {
                throw new ArgumentNullException("toolName");
            }

            if (logDirectory == null)
            {
                throw new ArgumentNullException("logDirectory");
            }

            return CreateFile(toolName, logDirectory, tracing);
        }

        /// <summary>
        /// Setting xslt output the loginformation when write file to legend
        /// </summary>
        /// <param name="xslt">The style must matched your output data structure, or it doesn't work</param>
        public static void SetXSLT(string xslt)
        {
            // Takes effect only for files created after this call, because the instruction is
            // written during CreateFile.
            styleSheetPath = xslt;
        }

        private static void emitXSLT(Stream fs)
        {
            if (styleSheetPath != null)
            {
                StreamWriter writer = new StreamWriter(fs);
                // The path goes into the href attribute exactly as given.
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "<?xml-stylesheet type=\"text/xsl\" href=\"{0}\"?>", styleSheetPath));
                writer.Flush();
            }
        }

        /// <summary>
        /// Thread safe logger implementation.
        /// It used to write log from option output to Console
        /// </summary>
        /// <param name="message">The message need to be logged to the system</param>
        public static void Print(string message)
        {
            Print(true, message);
        }

        /// <summary>
        /// Thread safe logger implementation with string format supported
        /// It used to write log from option output to Console
        /// </summary>
        /// <param name="format">The message string format</param>
        /// <param name="args">The message parameters</param>
        public static void Print(string format, params object[] args)
        {
            Print(true, format, args);
        }

        /// <summary>
        /// Thread safe logger implementation with bool switch to enable/disable write to legend. 
        /// </summary>
        /// <param name="traceable">turn on/off write the message to legend</param>
        /// <param name="message">The message need to be logged to the system</param>
        public static void Print(bool traceable, string message)
        {
            // Passing the message as an argument to "{0}" keeps braces in it from being read as
            // format items.
            Print(traceable, "{0}", message);
        }

        /// <summary>
        /// Thread safe logger implementation with bool switch to enable/disable write to legend.  string format supported
        /// out put modeule to generate standard log for tools.  It used to writing log from option output to Console and write the message to the xml legend 
        /// if both message and xml legend enabled.
        /// </summary>
        /// <param name="traceable">turn on/off write the message to legend</param>
        /// <param name="format">The message string format</param>
        /// <param name="args">The message parameters</param>
        public static void Print(bool traceable, string format, params object[] args)
        {
            lock (syncRoot)
            {
                // The console always gets the message, whether or not a log file is open or
                // tracing is on.
                Console.Out.WriteLine(format, args);

                lock (itemsClosed)
                {
                    // The file gets the message only when tracing is on, the caller allows it, the
                    // file is open and an items element is open.
                    if (_tracing && traceable && _red != null && _red.CanWrite && !(bool)itemsClosed && !(bool)isClosed)
                    {
                        GenericLog log = new GenericLog();
                        // Invariant culture keeps numbers and dates in the log the same on every
                        // machine.
                        log.Message = string.Format(CultureInfo.InvariantCulture, format, args);
                        Logger.Log(log, _red);
                    }
                }
            }
        }

        /// <summary>
        /// It used to write error information from output to Console and write error message to the xml legend 
        /// if both message and xml legend enabled
        /// out put modeule to generate standard log for tools.
        /// </summary>
        /// <param name="format">The message string format</param>
        /// <param name="args">The message parameters</param>
        public static void Error(string format, params object[] args)
        {
            lock (syncRoot)
            {
                // Errors go to standard error, apart from Print output on standard out.
                Console.Error.WriteLine(format, args);

                lock (itemsClosed)
                {
                    // Unlike Print, there is no per-call switch. The only gates are tracing and
                    // the open file and items state.
                    if (_tracing && _red != null && _red.CanWrite && !(bool)itemsClosed && !(bool)isClosed)
                    {
                        GenericLog log = new GenericLog();
                        log.Message = string.Format(format, args);
                        Logger.Log(log, _red);
                    }
                }
            }
        }

        /// <summary>
        /// Thread safe logger implementation.  It writes the message to the xml legend if both message and 
        /// xml legend switchers are enabled
        /// This is the simplified version trace module only support one entry of string type trace message.
        /// </summary>
        /// <param name="message">The message written to legend</param>
        public static void Trace(string message)
        {
            // "{0}" keeps braces in the message from being read as format items.
            Trace("{0}", message);
        }

        /// <summary>
        /// Thread safe logger implementation.  It writes the message to the xml legend if both message and 
        /// xml legend switchers are enabled
        /// This is the enhanced version of trace module, support generic string type formating, and variable length of trace message.
        /// </summary>
        /// <param name="format">The format need to written to legend</param>
        /// <param name="args">The arguments need to written to legend</param>
        public static void Trace(string format, params object[] args)
        {
            // Nothing goes to the console. Trace output appears only in the log file.
            lock (syncRoot)
            {
                lock (itemsClosed)
                {
                    if (_tracing && _red != null && _red.CanWrite && !(bool)itemsClosed && !(bool)isClosed)
                    {
                        GenericLog log = new GenericLog();
                        // The Type value marks these entries apart from Print and Error entries.
                        log.Type = "Tracing";
                        log.Message = string.Format(CultureInfo.InvariantCulture, format, args);
                        Logger.Log(log, _red);
                    }
                }
            }
        }

        /// <summary>
        /// Print a line with the user specified character.
        /// </summary>
        /// <param name="character">The character specified to be printed out to Console.</param>
        public static void PrintBreak(char character)
        {
            // Default width, used when the console window size cannot be read.
            int bufferWidth = 80;

            try
            {
                bufferWidth = Console.WindowWidth;
            }
            //Console.WindowWidth getter property may throw IOException
            catch(IOException)
            {
                
            }

            // One column less than the width keeps the console from wrapping onto an extra blank
            // line. For example, width 80 gives 79 characters.
            string buffer = new string(character, bufferWidth - 1);
            Console.Out.WriteLine(buffer);
        }

        /// <summary>
        /// output module, used to tag the output file in items so the user need to open the item if it is closed
        /// </summary>
        public static void OpenItems()
        {
            lock (syncRoot)
            {
                lock (itemsClosed)
                {
                    // Writes the tag only on a change from closed to open, so repeated calls never
                    // nest items elements.
                    if (_red != null && _red.CanWrite && !(bool)isClosed && (bool)itemsClosed)
                    {
                        Logger.OpenTag("items", _red);
                    }
                    itemsClosed = false;
                }
            }
        }

        /// <summary>
        /// output module, used to tag the output file in items so the user need to close the item if it was opened
        /// </summary>
        public static void CloseItems()
        {
            lock (syncRoot)
            {
                lock (itemsClosed)
                {
                    // Only an open items element is closed, so extra calls write nothing.
                    if (_red != null && _red.CanWrite && !(bool)isClosed && !(bool)itemsClosed)
                    {
                        Logger.CloseTag("items", _red);
                        itemsClosed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the given object to the open log file
        /// </summary>
        /// <param name="zenMessage">The object to serialize</param>
        public static void Serialize(Object zenMessage)
        {
            lock (syncRoot)
            {
                // When no file is open the object is silently dropped. Unlike Print, neither
                // tracing nor the items state is checked.
                if (!(bool)isClosed)
                {
                    if (_red == null) 
                    {
                        // Reached only when the file is marked open but the stream is missing.
                        throw new Exception("Log file uninitialized");
                    }
                    Logger.Log(zenMessage, _red);
                    // Flushed after each object so the data is on disk even if Close is never
                    // called.
                    _red.Flush();
                }
            }
        }

        /// <summary>
        /// Closes the open tags and the log file
        /// </summary>
        public static void Close()
        {
            lock (syncRoot)
            {
                // Nothing happens if no file was created or it is already closed, so Close can be
                // called more than once.
                if (_red != null && _red.CanWrite && !(bool)isClosed)
                {
                    lock (itemsClosed)
                    {
                        if (!(bool)itemsClosed)
                        {
                            // The items element closes before RED so the elements stay properly
                            // nested.
                            Logger.CloseTag("items", _red);
                            itemsClosed = true;
                        }
                    }
                    Logger.CloseTag("RED", _red);
                    _red.Close(); //Clean up for FileStream
                    // Set after the stream is closed, so later writes find it closed and skip the
                    // file.
                    isClosed = true;
                }
            }
        }
    }
}
