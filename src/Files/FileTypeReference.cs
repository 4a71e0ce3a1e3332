/*
 * Maps file names and extensions to DocType categories using fixed uppercase lookup tables. The
 * constructor creates every dictionary and then fills it through the Load methods, so all tables
 * are ready before any lookup. GetDocType strips a .LKT marker from the name, takes the extension
 * and hands it to GetDocTypeByExtension, which searches the general tables in a fixed order.
 * GetDetailOfficeType uses the separate word, Excel and PowerPoint tables to tell office formats
 * apart. Names with no known extension yield DocType.NONE.
 */
using System;
using System.Collections.Generic;
using System.IO;
namespace LOCKet.Files{
    public class FileTypeReference{
        /// <summary>
        /// Each table is keyed by an extension in uppercase without its dot. The default comparer
        /// is case-sensitive, so every lookup uppercases its key first.
        /// </summary>
        private Dictionary<string,DocType> officeFile;
        private Dictionary<string,DocType> imageFile;
        private Dictionary<string,DocType> xmlFile;
        private Dictionary<string,DocType> pdfFile;
        /// <summary>
        /// Holds the same DOC, XLS and PPT extensions as the word, Excel and PowerPoint tables, but
        /// maps all of them to the single OFFICE value used by GetDocTypeByExtension.
        /// </summary>
        private Dictionary<string,DocType> officeType;
        /// <summary>
        /// Read only by GetDetailOfficeType, never by GetDocTypeByExtension.
        /// </summary>
        private Dictionary<string,DocType> wordFile;
        private Dictionary<string,DocType> pptFile;
        private Dictionary<string,DocType> excelFile;
        private Dictionary<string,DocType> video;
        private Dictionary<string,DocType> audio;
		private Dictionary<string,DocType> psFile;
		private Dictionary<string,DocType> pagesFile;
		private Dictionary<string,DocType> numberGenieFile;
		private Dictionary<string,DocType> keynoteGenieFile;
		private Dictionary<string,DocType> aiFile;

		/// <summary>
		/// The dictionaries must exist before the Load calls below. Each loader fills its own
		/// tables, so their order does not matter. Dictionary.Add throws on a repeated key, so
		/// listing an extension twice in one table makes construction fail.
		/// </summary>
		public FileTypeReference(){
            officeFile = new Dictionary<string,DocType>();
            imageFile = new Dictionary<string,DocType>();
            xmlFile = new Dictionary<string,DocType>();
            pdfFile = new Dictionary<string,DocType>();
			officeType = new Dictionary<string,DocType>();
			wordFile=new Dictionary<string,DocType>();
			pptFile=new Dictionary<string,DocType>();
			excelFile=new Dictionary<string,DocType>();
			video=new Dictionary<string, DocType> ();
			audio = new Dictionary<string, DocType> ();
			psFile=new Dictionary<string,DocType>();
			pagesFile=new Dictionary<string,DocType>();
			numberGenieFile=new Dictionary<string,DocType>();
			keynoteGenieFile=new Dictionary<string,DocType>();
			aiFile=new Dictionary<string,DocType>();
            LoadOfficeFile();
            LoadImageFile();
            LoadXMLFile();
            LoadPDFFileTypes();
            LoadOfficeFileTypes();
            LoadPSFile();
            LoadPagesFile();
            LoadNumberFile();
            LoadKeynoteFile();
            LoadAIFile();
			LoadOfficeDetailTypes ();
			LoadVideoFile();
			LoadAudioFile ();
        }
        /// <summary>
        /// Source code, markup, config and plain-text extensions; every entry here maps to TXT.
        /// </summary>
        void LoadOfficeFile(){
            officeFile.Add("APPLESCRIPT",DocType.TXT);
            officeFile.Add("AS",DocType.TXT);
            officeFile.Add("AS3",DocType.TXT);
            officeFile.Add("C",DocType.TXT);
            officeFile.Add("CC",DocType.TXT);
            officeFile.Add("CLISP",DocType.TXT);
            officeFile.Add("COFFEE",DocType.TXT);
            officeFile.Add("CPP",DocType.TXT);
            officeFile.Add("CS",DocType.TXT);
            officeFile.Add("CSS",DocType.TXT);
            officeFile.Add("CSV",DocType.TXT);
            officeFile.Add("CXX",DocType.TXT);
            officeFile.Add("DEF",DocType.TXT);
            officeFile.Add("DIFF",DocType.TXT);
            officeFile.Add("ERL",DocType.TXT);
            officeFile.Add("FOUNTAIN",DocType.TXT);
            officeFile.Add("FT",DocType.TXT);
            officeFile.Add("H",DocType.TXT);
            officeFile.Add("HPP",DocType.TXT);
            officeFile.Add("HTM",DocType.TXT);
            officeFile.Add("HTML",DocType.TXT);
            officeFile.Add("HXX",DocType.TXT);
            officeFile.Add("INC",DocType.TXT);
            officeFile.Add("INI",DocType.TXT);
            officeFile.Add("JAVA",DocType.TXT);
            officeFile.Add("JS",DocType.TXT);
            officeFile.Add("JSON",DocType.TXT);
            officeFile.Add("LESS",DocType.TXT);
            officeFile.Add("LOG",DocType.TXT);
            officeFile.Add("LUA",DocType.TXT);
            officeFile.Add("M",DocType.TXT);
            officeFile.Add("MARKDOWN",DocType.TXT);
            officeFile.Add("MAT",DocType.TXT);
            officeFile.Add("MD",DocType.TXT);
            officeFile.Add("MDOWN",DocType.TXT);
            officeFile.Add("MKDN",DocType.TXT);
            officeFile.Add("MM",DocType.TXT);
            officeFile.Add("MUSTACHE",DocType.TXT);
            officeFile.Add("MXML",DocType.TXT);
            officeFile.Add("PATCH",DocType.TXT);
            officeFile.Add("PHP",DocType.TXT);
            officeFile.Add("PHTML",DocType.TXT);
            officeFile.Add("PL",DocType.TXT);
            officeFile.Add("PLIST",DocType.TXT);
            officeFile.Add("PROPERTIES",DocType.TXT);
            officeFile.Add("PY",DocType.TXT);
            officeFile.Add("RB",DocType.TXT);
            officeFile.Add("SASS",DocType.TXT);
            officeFile.Add("SCSS",DocType.TXT);
            officeFile.Add("SH",DocType.TXT);
            officeFile.Add("SHTML",DocType.TXT);
            officeFile.Add("SQL",DocType.TXT);
            officeFile.Add("TAB",DocType.TXT);
            officeFile.Add("TASKPAPER",DocType.TXT);
            officeFile.Add("TEX",DocType.TXT);
            officeFile.Add("TEXT",DocType.TXT);
            officeFile.Add("TMPL",DocType.TXT);
            officeFile.Add("TSV",DocType.TXT);
            officeFile.Add("TXT",DocType.TXT);
            officeFile.Add("URL",DocType.TXT);
            officeFile.Add("V",DocType.TXT);
            officeFile.Add("B",DocType.TXT);
            officeFile.Add("XHTML",DocType.TXT);
            officeFile.Add("YAML",DocType.TXT);
            officeFile.Add("YML",DocType.TXT);
        }
        void LoadImageFile(){
            imageFile.Add("PNG",DocType.IMAGE);
            imageFile.Add("JPG",DocType.IMAGE);
            imageFile.Add("JPEG",DocType.IMAGE);
            imageFile.Add("BMP",DocType.IMAGE);
            imageFile.Add("TIF",DocType.IMAGE);
            imageFile.Add("JFIF",DocType.IMAGE);
            imageFile.Add("TIFF",DocType.IMAGE);
			imageFile.Add("ICO",DocType.IMAGE);
			// GIF alone maps to DIMAGE rather than IMAGE.
			imageFile.Add("GIF",DocType.DIMAGE);
        }
        void LoadXMLFile(){
            xmlFile.Add("XML", DocType.XML);
            xmlFile.Add("XAML", DocType.XML);
        }
        void LoadPDFFileTypes()
        {
            pdfFile.Add("PDF", DocType.PDF);
        }
        /// <summary>
        /// load office file
        /// </summary>
        void LoadOfficeFileTypes() {
			officeType.Add("DOC", DocType.OFFICE);
			officeType.Add("DOCX", DocType.OFFICE);
			officeType.Add("XLSX", DocType.OFFICE);
			officeType.Add("XLS", DocType.OFFICE);
			officeType.Add("PPTX", DocType.OFFICE);
			officeType.Add("PPT", DocType.OFFICE);
        }
		void LoadPSFile(){
			psFile.Add("PS",DocType.PS);
		}
		void LoadPagesFile(){
			pagesFile.Add("PAGES",DocType.PAGE);
		}
		void LoadNumberFile(){
			numberGenieFile.Add("NUMBERS",DocType.NUMBER);
		}
		void LoadKeynoteFile(){
			keynoteGenieFile.Add("KEYNOTE",DocType.KEYNOTE);
		}
		void LoadAIFile(){
			aiFile.Add("AI",DocType.AI);
		}
        /// <summary>
        /// Fills three tables at once. A name like REPORT.DOCX resolves to WORD here but to OFFICE
        /// through GetDocType.
        /// </summary>
        void LoadOfficeDetailTypes() {
            wordFile.Add("DOC", DocType.WORD);
            wordFile.Add("DOCX", DocType.WORD);
            excelFile.Add("XLSX", DocType.EXCEL);
            excelFile.Add("XLS", DocType.EXCEL);
            pptFile.Add("PPTX", DocType.PPT);
            pptFile.Add("PPT", DocType.PPT);

        }
		void LoadVideoFile(){
			video.Add ("3G2", DocType.VIDEO);
			video.Add ("3GP", DocType.VIDEO);
			video.Add ("3GPP", DocType.VIDEO);
			video.Add ("3GPP2", DocType.VIDEO);
			video.Add ("ASF", DocType.VIDEO);
			video.Add ("AVI", DocType.VIDEO);
			video.Add ("DV", DocType.VIDEO);
			video.Add ("DVI", DocType.VIDEO);
			video.Add ("FLV", DocType.VIDEO);
			video.Add ("M2T", DocType.VIDEO);
			video.Add ("M4V", DocType.VIDEO);
			video.Add ("MKV", DocType.VIDEO);
			video.Add ("MOV", DocType.VIDEO);
			video.Add ("MP4", DocType.VIDEO);
			video.Add ("MPEG", DocType.VIDEO);
			video.Add ("MPG", DocType.VIDEO);
			video.Add ("MTS", DocType.VIDEO);
			video.Add ("OGV", DocType.VIDEO);
			video.Add ("OGX", DocType.VIDEO);
			video.Add ("RM", DocType.VIDEO);
			video.Add ("RMVB", DocType.VIDEO);
			video.Add ("TS", DocType.VIDEO);
			video.Add ("VOB", DocType.VIDEO);
			video.Add ("WEBM", DocType.VIDEO);
			video.Add ("WMV", DocType.VIDEO);
			video.Add ("DAT", DocType.VIDEO);
			video.Add ("QT", DocType.VIDEO);
			video.Add ("SWF", DocType.VIDEO);
		}
		void LoadAudioFile(){
			audio.Add ("AAC", DocType.MUSIC);
			audio.Add ("AIF", DocType.MUSIC);
			audio.Add ("AIFC", DocType.MUSIC);
			audio.Add ("AIFF", DocType.MUSIC);
			audio.Add ("FLAC", DocType.MUSIC);
			audio.Add ("M4A", DocType.MUSIC);
			audio.Add ("M4B", DocType.MUSIC);
			audio.Add ("M4P", DocType.MUSIC);
			audio.Add ("M4R", DocType.MUSIC);
			audio.Add ("MID", DocType.MUSIC);
			audio.Add ("MP3", DocType.MUSIC);
			audio.Add ("OGA", DocType.MUSIC);
			audio.Add ("OGG", DocType.MUSIC);
			audio.Add ("OPUS", DocType.MUSIC);
			audio.Add ("RA", DocType.MUSIC);
			audio.Add ("RAM", DocType.MUSIC);
			audio.Add ("SPX", DocType.MUSIC);
			audio.Add ("WAV", DocType.MUSIC);
			audio.Add ("WMA", DocType.MUSIC);
			audio.Add ("APE", DocType.MUSIC);
			audio.Add ("TTA", DocType.MUSIC);
			audio.Add ("TAK", DocType.MUSIC);
			audio.Add ("MP2", DocType.MUSIC);
		}
        /// <summary>
        /// Uppercases the name, deletes every .LKT occurrence, then keeps the extension without its
        /// dot. Example: report.docx.lkt becomes REPORT.DOCX.LKT, then REPORT.DOCX, and
        /// Path.GetExtension gives .DOCX, which is returned as DOCX. A name with no extension gives
        /// an empty string. fileName must not be null, since ToUpper is called on it.
        /// </summary>
        string GetExtendName(string fileName) {
            string dst = fileName.ToUpper();
            dst = dst.Replace(".LKT","");
            string ext = Path.GetExtension(dst);
			// Path.GetExtension returns an empty string when there is no extension, so the leading
			// dot is removed only when something was returned.
			if(ext.Length>=1) ext = ext.Remove(0,1);
            return ext;
        }
        /// <summary>
        /// Returns WORD, EXCEL or PPT for a matching office extension and NONE for anything else,
        /// including an empty extension. The three tables share no keys, so the order of the checks
        /// does not change the result.
        /// </summary>
        public DocType GetDetailOfficeType(string docName) {
            string ext=GetExtendName(docName);
            DocType type = DocType.NONE;
            if (!string.IsNullOrEmpty(ext)){
                if (wordFile.ContainsKey(ext)) type = wordFile[ext];
                else if (excelFile.ContainsKey(ext)) type = excelFile[ext];
                else if (pptFile.ContainsKey(ext)) type = pptFile[ext];
            }
            return type;
        }
        public DocType GetDocType(string docName) {
			return GetDocTypeByExtension (GetExtendName (docName));
        }
		/// <summary>
		/// Accepts an extension with or without dots and in any case, because every dot is removed
		/// before uppercasing: .png and png both become PNG. The tables are tried in the order
		/// written and the first one holding the key decides, so an extension added to two tables
		/// takes the earlier table's value. Unknown or empty input gives NONE. A null extension
		/// throws because Replace is called on it.
		/// </summary>
		public DocType GetDocTypeByExtension(string extension){
			string ext=extension.Replace(".","").ToUpper();
			DocType type = DocType.NONE;
			if (!string.IsNullOrEmpty(ext)){
			if (officeFile.ContainsKey(ext)) type = officeFile[ext];
			else if (imageFile.ContainsKey(ext)) type = imageFile[ext];
			else if (xmlFile.ContainsKey(ext)) type = xmlFile[ext];
			else if (pdfFile.ContainsKey(ext)) type = pdfFile[ext];
			else if (officeType.ContainsKey(ext)) type = officeType[ext];
			else if (video.ContainsKey(ext)) type = video[ext];
			else if (audio.ContainsKey(ext)) type = audio[ext];
			else if( psFile.ContainsKey(ext)) type = psFile[ext];
			else if (pagesFile.ContainsKey(ext)) type = pagesFile[ext];
			else if (numberGenieFile.ContainsKey(ext)) type = numberGenieFile[ext];
			else if (keynoteGenieFile.ContainsKey(ext)) type = keynoteGenieFile[ext];
			else if (aiFile.ContainsKey(ext)) type = aiFile[ext];
			
			}
			return type;
		}
    }
}
