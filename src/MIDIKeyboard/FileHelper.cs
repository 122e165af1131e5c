/*
 * Saves and loads program settings and the chord pad list as one XML file under a MidiKeysFile
 * root, and lists saved files in the user's Documents folder. SaveFile and LoadFile work on the
 * ProgramSet and ChordPadSets properties of an instance, so set them before saving and read them
 * after a load that returned true. Both methods treat an empty name as the default file in the
 * application data folder, and for the errors they catch they write to the console and return
 * false.
 */
using System;
using System.IO;
using System.Xml;

using System.Collections.Generic;
using System.Xml.Serialization;
using MIDIKeyboard.DataStructures;

namespace MIDIKeyboard
{
	/// <summary>
	/// Manages storage and retrieval of program and chord pad settings from xml files.
	/// </summary>
	class FileHelper
	{
		//	file xml tags and comments
		public const string FILE_EXT = ".midikeys.xml"; //	.midikeys.xml
		public const string FILE_EXT2 = ".xml";

		#region folder paths
		/// <summary>
		/// Set once when the class is first used, from the Documents folder plus USERFOLDER;
		/// CheckUserFolder and GetUserFiles create the folder when it is missing.
		/// </summary>
		static private string _UserFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\" + USERFOLDER;
		public static string UserFolderPath
		{
			get { return _UserFolderPath; }
		}
		static private string _AppDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\" + USERFOLDER;
		public static string AppDataPath
		{
			get { return _AppDataPath; }
		}
		#endregion 

		//	xml objects and strings
		public const string XML_FILE_ID	= "MidiKeysFile";
		public ProgramSettings ProgramSet { get; set; }
		public const string DEFAULT_FILE = "default";
		public const string APPFOLDER = "DorvoVex";
		public const string USERFOLDER = "DorvoVex";
        public List<ChordPadSettings> ChordPadSets { get; set; }

        public static List<string> GetUserFiles()
		{
			DirectoryInfo dir = new DirectoryInfo(FileHelper.UserFolderPath);
			List<string> files = new List<string>();
			// Creates the folder first so that GetFiles on the DirectoryInfo made above does not
			// fail on a first run.
			if(!Directory.Exists(UserFolderPath))
				Directory.CreateDirectory(UserFolderPath);

            foreach (FileInfo fi in dir.GetFiles())
            {
                // The check runs on the lower-cased full path, so "Song.MIDIKEYS.xml" matches and
                // is listed as "Song" after the extension is removed ignoring case.
                if (fi.ToString().ToLower().Contains(FILE_EXT))
                    files.Add(Path.GetFileName(fi.ToString().Replace(FILE_EXT, "", StringComparison.OrdinalIgnoreCase)));
            }
            return files;
        }

        public static void CheckUserFolder()
        {
            if (!Directory.Exists(UserFolderPath))
                Directory.CreateDirectory(UserFolderPath);
        }
        /// <summary>
        /// Returns false when nothing was written.
        /// </summary>
        public bool SaveFile(string FileName)
		{
			XmlWriter writer;
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// Empty name means the default file, e.g. AppData\DorvoVex\default.midikeys.xml.
			if (FileName == "")
			{
				//	Save file in Application Data folder
				string p = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + APPFOLDER;
				if (!Directory.Exists(p))
				{
					try
					{
						Directory.CreateDirectory(p);
					}
					catch (Exception exc)
					{
						System.Console.WriteLine(exc.Message);
						// Save failures are logged to the console, and nothing is written.
						return false;
					}
				}
				FileName = (p + "\\" + FileHelper.DEFAULT_FILE + FILE_EXT);
			}
			try
			{
				// Only an IOException here becomes false; other exceptions from opening the file
				// reach the caller.
				writer = XmlWriter.Create(FileName, settings);
			}
			catch (IOException exc)
			{
				System.Console.WriteLine(exc.Message);
				return false;
			}

			//	Create Xml file with serialized data
			writer.WriteStartDocument();
			writer.WriteStartElement(XML_FILE_ID);

			// A null property is left out of the file; the default root names, ProgramSettings and
			// ArrayOfChordPadSettings, are the names LoadFile switches on.
			if (ProgramSet != null)
            {
				XmlSerializer progSetSerializer = new XmlSerializer(typeof(ProgramSettings));
				progSetSerializer.Serialize(writer, ProgramSet);
			}

			if (ChordPadSets != null)
            {
				XmlSerializer chordPadsSerializer = new XmlSerializer(typeof(List<ChordPadSettings>));
				chordPadsSerializer.Serialize(writer, ChordPadSets);
			}

			writer.WriteEndElement();
			writer.WriteEndDocument();
			// Close flushes the buffered output, so the file is complete only after this call.
			writer.Close();
			return true;
		}

		public bool LoadFile(string FileName)
		{
			var xmlDoc = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while loading.
			xmlDoc.XmlResolver = null;
			
			//	If no parameter, load default file
			if (FileName == "")
			{
				string p =  System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\" + APPFOLDER + "\\" + DEFAULT_FILE + FILE_EXT;
				if (File.Exists(p))
					FileName = p;
				else
				{
					// A missing default file is created from the current properties, and false
					// tells the caller nothing was loaded.
					SaveFile("");
					return false;
				}
			}

			try
			{
				xmlDoc.Load(FileName);
			}
			catch (Exception exc)
			{
				System.Console.WriteLine("Error: {0}", exc.Message);
				return false;
			}

			// Any well-formed XML loads, so the root name is checked before its children are read.
			if (xmlDoc.DocumentElement.Name != XML_FILE_ID)
			{
				System.Console.WriteLine("Incompatible file.");
				return false;
			}
			try
			{
				// Each child is read again from its own XML text; elements with other names are
				// skipped, and a property whose element is absent keeps its earlier value.
				foreach (XmlNode childNode in xmlDoc.DocumentElement.ChildNodes)
				{
					//	load program settings
					StringReader sr = new StringReader(childNode.OuterXml);
					switch(childNode.Name)
                    {
						case "ProgramSettings":
                            {
								XmlSerializer serializer1 = new XmlSerializer(typeof(ProgramSettings));
								ProgramSet = (ProgramSettings)serializer1.Deserialize(sr);
								break;
							}
						case "ArrayOfChordPadSettings":
                            {
								XmlSerializer serializer1 = new XmlSerializer(typeof(List<ChordPadSettings>));
								ChordPadSets = (List<ChordPadSettings>)serializer1.Deserialize(sr);
								break;
							}
                    }
				}
			}
			catch (InvalidOperationException exc)
			{
				// A value that cannot be read, e.g. text in a number field, fails the load like a
				// damaged file.
				System.Console.WriteLine("Error: {0}", exc.Message);
				return false;
			}
			return true;
		}
	}
}
