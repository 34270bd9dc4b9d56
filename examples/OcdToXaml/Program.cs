/*
 * Reads one OCAD map file twice: first through OcadMapLibrary to print its version, scale and
 * counts of colors, symbols and objects, then through OcdToXamlConverter to build a
 * FrameworkElement and save it as XAML. The exit code is 2 for a wrong argument count, 1 when
 * either reader rejects the file, and 0 after writing.
 */
using System;
using System.IO;
using System.Windows;
using OcadMapLibrary;
using OcdToXamlConverter;

namespace OcdToXaml
{
    //======================================================================
    //	Class:		Program
    //	Descr.:		OcdToXaml <map.ocd> <map.xaml>: prints the facts of an
    //              OCAD 6-10 map and converts it to a XAML file.
    //----------------------------------------------------------------------
    public static class Program
    {
        /// <summary>
        /// WPF objects such as the FrameworkElement built below must be created on a
        /// single-threaded apartment thread.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: OcdToXaml <map.ocd> <map.xaml>");
                return 2;
            }

            // Read the map with the OcadMapLibrary
            OcadMap map = new OcadMap();
            bool loaded;
            // Only EndOfStreamException becomes a failed load here; any other exception from
            // LoadMap leaves Main unhandled.
            try
            {
                loaded = map.LoadMap(args[0]);
            }
            catch (EndOfStreamException)
            {
                // shorter than a file header
                loaded = false;
            }
            if (!loaded)
            {
                Console.Error.WriteLine(args[0] + ": could not be read as an OCAD 6-10 map");
                return 1;
            }
            Console.WriteLine("Version: " + map.MapInfo.GetOcadVersionString);
            Console.WriteLine("Scale:   1:" + map.MapInfo.Scale);
            Console.WriteLine("Colors:  " + map.MapColors.Count);
            Console.WriteLine("Symbols: " + map.MapSymbols.Count);
            Console.WriteLine("Objects: " + map.MapObjects.Count);

            // Convert it with the OcdToXamlConverter
            OcdFileReader reader = new OcdFileReader();
            // The converter parses the file again on its own, so it can still reject a map the
            // first library accepted.
            if (!reader.LoadFile(args[0]))
            {
                Console.Error.WriteLine(args[0] + ": could not be read as an OCAD 6-10 map");
                return 1;
            }
            FrameworkElement element = reader.CreateMap();
            OcdFileReader.SaveAsXaml(element, args[1]);
            // Version and scale here come from the converter's reader, not from map.MapInfo.
            Console.WriteLine("Wrote " + args[1] + " (version " + reader.GetVersionString() + ", scale 1:" + reader.GetScale() + ")");
            return 0;
        }
    }
}
