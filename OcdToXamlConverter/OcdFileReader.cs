using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace OcdToXamlConverter
{
    /// <summary>
    /// Defines constant forms of hatching, tiling and offsetting.
    /// </summary>
    public enum CustomOffsetMode
    {
        /// <summary>
        /// Predictable snaps the first tile to a whole multiple of the spacing, measured from the
        /// origin, so that separate areas share one grid. Normal starts the tiles at the area's own
        /// left and top edge.
        /// </summary>
        Predictable = 0,
        Normal = 1
    }

    /// <summary>
    /// Defines constant forms of hatching, tiling and offsetting.
    /// </summary>
    public enum CustomTileMode
    {
        Normal = 0,
        /// <summary>
        /// Honeycomb shifts every second row left by half the horizontal pitch.
        /// </summary>
        Honeycomb = 1
    }

    //======================================================================
    //	Class:		OcdFileReader
    //	Descr.:		The class reads binary maps and converts them to
    //              WPF FrameworkElement objects.
    //----------------------------------------------------------------------
    public class OcdFileReader
    {
        //..................................................................
        // Private attributes
        //..................................................................
        private OcdBaseFileReader reader;

        //..................................................................
        // Constructor
        //..................................................................
        //------------------------------------------------------------------
        //	Method:		OcdFileReader
        //	Descr.:		Default constructor
        //------------------------------------------------------------------
        public OcdFileReader()
        {
            this.reader = null;
        }

        //------------------------------------------------------------------
        //	Method:		CleanUp
        //	Descr.:		The method must be called in order to release the
        //              resources claimed by the class instance.
        //------------------------------------------------------------------
        public void CleanUp()
        {
            if (this.reader != null)
            {
                this.reader.CleanUp();
            }
        }

        //------------------------------------------------------------------
        //	Method:		LoadFile
        //	Descr.:		The method tries to open a map file and to read its
        //              structure.
        //------------------------------------------------------------------
        public bool LoadFile(string fileName)
        {
            // Releases any reader from a previous load before another file is opened.
            this.CleanUp();

            // A missing or unreadable file throws rather than returning false.
            FileStream ss = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(ss);

            // Check the file identification tag
            short s_id = br.ReadInt16();
            // The first 16-bit value, read little-endian by BinaryReader, must be 0x0CAD.
            // Otherwise the stream is closed and the file is rejected.
            if (s_id != 0x0CAD)
            {
                ss.Close();
                return false;
            }

            // Read versions
            short file_type = br.ReadInt16();
            // The header starts with three 16-bit values: the identification, the file type and
            // the version. Only the version decides which reader is used.
            short version = br.ReadInt16();
            // Rewinds to offset zero so the selected reader parses the whole file, header
            // included. Without this it would start six bytes in.
            ss.Seek(0, SeekOrigin.Begin);

            // Select the reader object based on the version
            if (version >= 6 && version <= 8) 
            {
                this.reader = new Ocd8FileReader();
                // The stream is left open here for the reader to read from. The result of LoadFile
                // is the reader's own result.
                return (this.reader.LoadFile(ss));
            }
            else if (version == 9 || version == 10)
            {
                this.reader = new Ocd9FileReader();
                return (this.reader.LoadFile(ss));
            }

            ss.Close();
            return false;
        }

        //------------------------------------------------------------------
        //	Method:		GetMainVersion
        //	Descr.:		The method returns the main version of the format
        //              read from a map file.
        //------------------------------------------------------------------
        public int GetMainVersion()
        {
            // With no reader created yet, each getter returns a neutral default (0, an empty
            // string, 0.0 or null) instead of throwing.
            if (this.reader == null)
            {
                return 0;
            }
            else
            {
                return this.reader.GetMainVersion();
            }
        }

        //------------------------------------------------------------------
        //	Method:		GetSubVersion
        //	Descr.:		The method returns the sub-version of the format
        //              read from a map file.
        //------------------------------------------------------------------
        public int GetSubVersion()
        {
            if (this.reader == null)
            {
                return 0;
            }
            else
            {
                return this.reader.GetSubVersion();
            }
        }

        //------------------------------------------------------------------
        //	Method:		GetVersionString
        //	Descr.:		The method returns the format version in a complete 
        //              string form.
        //------------------------------------------------------------------
        public string GetVersionString()
        {
            if (this.reader == null)
            {
                return "";
            }
            else
            {
                return this.reader.GetVersionString();
            }
        }

        //------------------------------------------------------------------
        //	Method:		GetScale
        //	Descr.:		The method returns the map scale.
        //------------------------------------------------------------------
        public double GetScale()
        {
            if (this.reader == null)
            {
                return 0.0;
            }
            else
            {
                return this.reader.GetScale();
            }
        }

        //------------------------------------------------------------------
        //	Method:		CreateMap
        //	Descr.:		The method creates a WPF visualization element
        //              from the map file previously read and parsed.
        //------------------------------------------------------------------
        public FrameworkElement CreateMap()
        {
            if (this.reader == null)
            {
                return null;
            }
            return this.reader.CreateMap();
        }

        //------------------------------------------------------------------
        //	Method:		SaveAsXaml
        //	Descr.:		The static method serializes an object into a XAML
        //              file.
        //------------------------------------------------------------------
        public static bool SaveAsXaml(UIElement elt, string fileName)
        {
            // FileMode.Create overwrites an existing file. Errors from the writer propagate after
            // the stream is closed, so a returned value is always true.
            FileStream ss = new FileStream(fileName, FileMode.Create);
            try
            {
                XamlWriter.Save(elt, ss);
            }
            finally
            {
                ss.Close();
            }
            return true;
        }
    }
}
