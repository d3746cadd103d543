/*
 * Describes one sample as a settable record: caption, paths, descriptive text, a build file, a
 * project path per language and tool version, and an executable path. Text fields start as empty
 * strings, while the project and executable paths start as null until assigned. The preview image
 * is loaded only when first asked for, then cached until ImageFileName changes.
 */
#region Using directives

using System.Xml.Serialization;
using System.Drawing;

using VelneNo.Common;

#endregion

namespace SampleBrowser
{
	/// <summary>
	/// Summary description for SampleInfo.
	/// </summary>
	class SampleInfo
	{
		public string Caption
		{
			get { return _caption;}
			set { _caption = value;}
		}

		public string SamplePath
		{
			get { return _samplePath;}
			set { _samplePath = value;}
		}

		public string SampleName
		{
			get { return _sampleName;}
			set { _sampleName = value;}
		}

		public string Description
		{	
			get{return _description;}
			set{_description = value;}		
		}

		public string Note
		{
			get{return _note;}
			set{_note = value;}
		}

		public string RunText
		{
			get { return _runText;}
			set { _runText = value;}
		}

		public string BuildFile
		{
			get { return _buildFile;}
			set { _buildFile = value;}
		}

		public string ImageFileName
		{
			get { return _imageFileName;}
			set 
			{
				// The cached image is dropped only when the name really differs, so assigning the
				// same name again keeps it, and GetImage loads the new file on its next call.
				if (_imageFileName != value)
				{
					_imageFileName = value;
					_image = null;
				}
			}
		}

		/// <summary>
		/// Returns null while the file name is null or empty; otherwise loads the file once and
		/// keeps it. Backslashes become the platform separator, so "img\a.png" still resolves where
		/// the separator is '/'. If Image.FromFile throws, nothing is cached and the next call
		/// tries again.
		/// </summary>
		public Image GetImage()
		{
			if (_image == null && !string.IsNullOrEmpty(_imageFileName))
				_image = Image.FromFile(_imageFileName.Replace('\\', System.IO.Path.DirectorySeparatorChar));
			return _image;
		}

		public string Cs2005ProjectPath
		{
			get { return _cs2005ProjectPath;}
			set { _cs2005ProjectPath = value;}
		}

		public string Vb2005ProjectPath
		{
			get { return _vb2005ProjectPath;}
			set { _vb2005ProjectPath = value;}
		}
		
		public string Cs2008ProjectPath
		{
			get { return _cs2008ProjectPath;}
			set { _cs2008ProjectPath = value;}
		}

		public string Vb2008ProjectPath
		{
			get { return _vb2008ProjectPath;}
			set { _vb2008ProjectPath = value;}
		}

		public string Cs2010ProjectPath
		{
			get { return _cs2010ProjectPath; }
			set { _cs2010ProjectPath = value; }
		}

		public string Vb2010ProjectPath
		{
			get { return _vb2010ProjectPath; }
			set { _vb2010ProjectPath = value; }
		}

		public string Cs2012ProjectPath
		{
			get { return _cs2012ProjectPath; }
			set { _cs2012ProjectPath = value; }
		}

		public string Vb2012ProjectPath
		{
			get { return _vb2012ProjectPath; }
			set { _vb2012ProjectPath = value; }
		}

		public string ExecutablePath
		{
			get { return _executablePath;}
			set { _executablePath = value;}
		}

		string _caption = string.Empty;
		string _samplePath = string.Empty;
		string _sampleName = string.Empty;	
		string _description = string.Empty;
		string _note = string.Empty;
		string _runText = string.Empty;
		string _buildFile = string.Empty;
		string _imageFileName = string.Empty;
		/// <summary>
		/// Cache filled by GetImage and cleared by the ImageFileName setter.
		/// </summary>
		Image _image;
		/// <summary>
		/// These paths have no initializer, so they are null until set, unlike the empty-string
		/// fields above.
		/// </summary>
		string _cs2005ProjectPath;
		string _vb2005ProjectPath;
		string _cs2008ProjectPath;
		string _vb2008ProjectPath;
		string _cs2010ProjectPath;
		string _vb2010ProjectPath;
		string _cs2012ProjectPath;
		string _vb2012ProjectPath;
		string _executablePath;
	}
}
