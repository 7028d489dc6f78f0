using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace SearchHelper
{
	/// <summary>
	/// Represents the XML based programm definitions.
	/// </summary>
	[XmlRoot("CmpData")]
	public class ProgramBase : Common.XmlParser<ProgramBase> {

		private List<XmlSection> _sections;
		private List<Picture> _pictures;

		/// <summary>
		/// Gets a value indicating whether the data is encrypted.
		/// </summary>
		[XmlIgnore]
		public override bool Crypt
		{
			get { return true; }
		}

		/// <summary>
		/// Gets or sets the version of the definitions.
		/// </summary>
		[XmlAttribute]
		public string Version { get; set; }

		/// <summary>
		/// Gets or sets the cleaner sections and programs.
		/// </summary>
		/// <value>The programms sections.</value>
		[XmlArray("CleanerTypes")]
		public List<XmlSection> Sections
		{
			get { return _sections ?? (_sections = new List<XmlSection>()); }
			set { _sections = value; }
		}

		/// <summary>
		/// Gets or sets the pictures database.
		/// </summary>
		/// <value>The pictures.</value>
		[XmlArray("DBPictures")]
		public List<Picture> Pictures
		{
			get { return _pictures ?? (_pictures = new List<Picture>()); }
			set { _pictures = value; }
		}

		/// <summary>
		/// Gets all programs.
		/// </summary>
		/// <returns></returns>
		public List<XmlProgramStructure> GetAllPrograms()
		{
			List<XmlProgramStructure> programCollection = new List<XmlProgramStructure>();

			for (int i = 0; i < Sections.Count; i++)
			{
				for (int j = 0; j < _sections[i].Programs.Count; j++)
				{
					XmlProgram prog = _sections[i].Programs[j];
					programCollection.Add(new XmlProgramStructure { SectionName = _sections[i].MySpecificType, ProgramName = prog.Name });
					programCollection[programCollection.Count - 1].SplittedType.AddRange(prog.Type.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
				}
			}

			return programCollection;
		}

        /// <summary>
        /// Represents a structure, that holds all information associated with an program defined in the xml structure
        /// </summary>
        public class XmlProgramStructure
        {
			private List<string> splittedType = new List<string>();
			private List<string> splittedLocalizedType = new List<string>();

			/// <summary>
            /// Gets or sets the name of the section, this program is defined in
            /// </summary>
            /// <value>The name of the section.</value>
            public string SectionName { get; set; }

            /// <summary>
            /// Gets or sets the localized name of the section, this program is defined in.
            /// <remarks>This returns <code>null</code> because there is no such thing implemented.</remarks>
            /// </summary>
            /// <value>The localized name of the section.</value>
            public string SectionLocalizedName { get; set; }

            /// <summary>
			/// Gets or sets the splitted type.
			/// </summary>
			/// <value>The splitted type.</value>
			public List<string> SplittedType
			{
				get { return splittedType; }
				set { splittedType = value; }
			}

			/// <summary>
			/// Gets or sets the splitted localized type.
			/// </summary>
			/// <value>The splitted localized type.</value>
			public List<string> SplittedLocalizedType
			{
				get { return splittedLocalizedType; }
				set { splittedLocalizedType = value; }
			}

			/// <summary>
            /// Gets or sets the name of the program.
            /// </summary>
            /// <value>The name of the program.</value>
            public string ProgramName { get; set; }

            /// <summary>
            /// Gets or sets the localized name of the program.
            /// <remarks>This returns <code>null</code> because there is no such thing implemented.</remarks>
            /// </summary>
            /// <value>The localized name of the program.</value>
            public string ProgramLocalizedName { get; set; }
        }
	}

	/// <summary>
	/// Represents a Pciture in the database
	/// </summary>
	public class Picture {

		private List<XmlPicture> _programs;
		/// <summary>
		/// Gets or sets the programms.
		/// </summary>
		/// <value>The programs.</value>
		[XmlArray("Programs")]
		public List<XmlPicture> Programs
		{
			get { return _programs ?? (_programs = new List<XmlPicture>()); }
			set { _programs = value; }
		}
	}

	/// <summary>
	/// Represents a detailed defintion of a Picture in the database.
	/// </summary>
	public class XmlPicture {
		/// <summary>
		/// Gets or sets the name of the picture
		/// </summary>
		/// <value>The name.</value>
		[XmlAttribute("Name")]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the image in base64 encoding
		/// </summary>
		/// <value>The picture byte array.</value>
		[XmlAttribute("Source")]
		public string PictureByteArray { get; set; }
	}

	/// <summary>
	/// Represents a section, where multiple programs will be defined.
	/// </summary>
	[XmlType("SpecificType")]
	public class XmlSection
	{
		private List<XmlProgram> _programs;
		/// <summary>
		/// Gets or sets the programs.
		/// </summary>
		/// <value>The programs.</value>
		[XmlElement("Program")]
		public List<XmlProgram> Programs
		{
			get { return _programs ?? (_programs = new List<XmlProgram>()); }
			set { _programs = value; }
		}

		/// <summary>
		/// Gets or sets the type of the specific.
		/// </summary>
		/// <value>The type of the specific.</value>
		[XmlAttribute("Name")]
		public string MySpecificType { get; set; }

		/// <summary>
		/// Creates the specified sp type.
		/// </summary>
		/// <param name="spType">Type of the sp.</param>
		/// <param name="programs">The programs.</param>
		/// <returns></returns>
		public static XmlSection Create(string spType, List<XmlProgram> programs)
		{
			XmlSection ret = new XmlSection();
			ret.MySpecificType = spType;
			ret.Programs = programs;

			return ret;
		}
	}

}
