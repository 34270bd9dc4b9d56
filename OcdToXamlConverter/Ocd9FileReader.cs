/*
 * Parses a version 9 or 10 .ocd map from a binary stream and renders its objects as WPF shapes on
 * a Canvas. LoadFile checks the header, then follows three linked chains of blocks (symbols,
 * object indexes, parameter strings) and builds the color table from the strings; each private
 * record class reads one fixed binary layout at the stream's current position with its own
 * BinaryReader. CreateMap walks the loaded elements, finds each element's symbol by number and
 * branches on the symbol's runtime type to draw points, lines, areas, rectangles, text and line
 * text, while building the union of their bounds. Color numbers resolve through the color list,
 * whose order also sets the z-index of every drawn child. CreateMap and the version and scale
 * getters return null or 0 until LoadFile has succeeded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace OcdToXamlConverter
{
    /// <summary>
    /// File reader class for .ocd files version 9
    /// </summary>
    public class Ocd9FileReader : OcdBaseFileReader
    {
        #region Local classes

        /// <summary>
        /// .ocd file header (for file version 9 and 10)
        /// </summary>
        private class TFileHeader
        {
            /// <summary>
            /// Fields are in read order, and Load consumes 48 bytes for them: one short, two bytes,
            /// two shorts and ten ints.
            /// </summary>
            public short OCADMark;
            public byte FileType;
            public byte FileStatus;
            public short Version;
            public short Subversion;
            /// <summary>
            /// FirstSymBlk, FirstIdxBlk and FirstStIndexBlk are absolute stream offsets;
            /// ReadSymbols, ReadObjects and ReadStrings seek straight to them to start their block
            /// chains.
            /// </summary>
            public int FirstSymBlk;
            public int FirstIdxBlk;
            public int Res0;
            public int Res1;
            public int Res2;
            public int InfoSize;
            public int FirstStIndexBlk;
            public int FileNamePos;
            public int FileNameSize;
            public int Res4;

            /// <summary>
            /// Reads from the stream's current position, since LoadFile calls it first and does no
            /// seek before it; returning false makes LoadFile clean up and fail.
            /// </summary>
            public bool Load(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);

                this.OCADMark = reader.ReadInt16();
                // A first 16-bit value other than 3245 rejects the stream at once, and every later
                // field keeps its default of 0.
                if (this.OCADMark != 3245) return false;
                this.FileType = reader.ReadByte();
                this.FileStatus = reader.ReadByte();
                this.Version = reader.ReadInt16();
                // Both version 9 and version 10 are accepted; any other value stops the read here.
                if (this.Version != 9 && this.Version != 10) return false;
                this.Subversion = reader.ReadInt16();
                this.FirstSymBlk = reader.ReadInt32();
                this.FirstIdxBlk = reader.ReadInt32();
                this.Res0 = reader.ReadInt32();
                this.Res1 = reader.ReadInt32();
                this.Res2 = reader.ReadInt32();
                this.InfoSize = reader.ReadInt32();
                this.FirstStIndexBlk = reader.ReadInt32();
                this.FileNamePos = reader.ReadInt32();
                this.FileNameSize = reader.ReadInt32();
                this.Res4 = reader.ReadInt32();

                return true;
            }
        }

        /// <summary>
        /// Abstract class for representation of symbol (for file version 9)
        /// </summary>
        private abstract class TBaseSym
        {
            // size of symbol
            public int Size;

            // symbol number
            public int Sym;

            // type of symbol
            public byte Otp;

            // user flags
            public byte Flags;

            // unused
            public bool Selected;

            // unused
            public byte Status;

            // unused
            public byte DrawingTool;

            // unused
            public byte CsMode;

            // unused
            public byte CsObjType;

            // unused
            public byte CsCdFlags;

            // unused
            public int Extent;

            // unused
            public int FilePos;

            // unused when symbols are in the Symbol Editor library
            public short[] Colors = new short[14];

            // unused
            public short Group;

            // unused
            public short nColors;

            // Description of the symbol
            public string Description;

            // icon bit map
            public byte[] IconBits = new byte[484];


            /// <summary>
            /// Create a specific symbol from the stream
            /// </summary>
            public static TBaseSym Create(Stream stream)
            {
                TBaseSym retval;

                // Peeks at the type byte 8 bytes in, right after the Size and Sym ints that Load
                // reads first, then rewinds so the chosen subclass reads the whole record from its
                // start.
                long position = stream.Position;
                stream.Seek(8, SeekOrigin.Current);
                BinaryReader reader = new BinaryReader(stream);
                byte type = reader.ReadByte();
                stream.Seek(position, SeekOrigin.Begin);

                // Only these six type values produce an object; any other value returns null with
                // the stream back at the record start, and ReadSymbols drops the null.
                switch (type)
                {
                    case (byte)SymbolTypes.Point:
                        retval = new TPointSym();
                        break;

                    case (byte)SymbolTypes.Line:
                        retval = new TLineSym();
                        break;

                    case (byte)SymbolTypes.Area:
                        retval = new TAreaSym();
                        break;

                    case (byte)SymbolTypes.Text:
                        retval = new TTextSym();
                        break;

                    case (byte)SymbolTypes.LineText:
                        retval = new TLTextSym();
                        break;

                    case (byte)SymbolTypes.Rectangle:
                        retval = new TRectSym();
                        break;

                    default:
                        return null;
                }

                // The bool result of Load is not checked here; every Load in this reader returns
                // true.
                retval.Load(stream);

                return retval;
            }


            /// <summary>
            /// Load symbol from stream
            /// </summary>
            public virtual bool Load(Stream stream)
            {
                // Reads the 572-byte prefix common to all symbol types; each subclass calls this
                // first and then reads its own fields directly after it, so the order of reads
                // must not change.
                BinaryReader reader = new BinaryReader(stream);
                this.Size = reader.ReadInt32();
                this.Sym = reader.ReadInt32();
                this.Otp = reader.ReadByte();
                this.Flags = reader.ReadByte();
                // Selected takes one byte; ReadBoolean yields true for any nonzero byte.
                this.Selected = reader.ReadBoolean();
                // Although marked unused, Status is read by CreateObject, which skips drawing
                // every element whose symbol has Status 2.
                this.Status = reader.ReadByte();
                this.DrawingTool = reader.ReadByte();
                this.CsMode = reader.ReadByte();
                this.CsObjType = reader.ReadByte();
                this.CsCdFlags = reader.ReadByte();
                this.Extent = reader.ReadInt32();
                this.FilePos = reader.ReadInt32();
                this.Group = reader.ReadInt16();
                this.nColors = reader.ReadInt16();
                // All 14 color slots are read whatever nColors holds, so the record length stays
                // fixed.
                for (int i = 0; i < Colors.Length; i++)
                {
                    this.Colors[i] = reader.ReadInt16();
                }
                // The description is a 32-byte length-prefixed field: byte 0 holds the character
                // count and the text starts at byte 1, so at most 31 characters fit and bytes
                // after the count are ignored.
                byte[] dest = reader.ReadBytes(32);
                string str = System.Text.Encoding.ASCII.GetString(dest, 1, dest[0]);
                this.Description = str;
                // The icon bitmap closes the common prefix; subclass data follows immediately.
                this.IconBits = reader.ReadBytes(484);

                return true;
            }
        }

        /// <summary>
        /// Point symbol representation (for file version 9)
        /// </summary>
        private class TPointSym : TBaseSym
        {
            /// <summary>
            /// DataSize bounds the element loop in Load, measured in the units that loop adds per
            /// element.
            /// </summary>
            public short DataSize;
            public short Reserved;
            public TSymElt[] Elts;


            public override bool Load(Stream stream)
            {
                base.Load(stream);

                BinaryReader reader = new BinaryReader(stream);
                this.DataSize = reader.ReadInt16();
                this.Reserved = reader.ReadInt16();

                // Reads TSymElt records until their summed size reaches DataSize, each element
                // counting its stnPoly plus 2. With DataSize 12 and elements of stnPoly 3 and 5,
                // the counter goes 5 then 12 and the loop stops after two elements; a DataSize of
                // 0 or less gives an empty array.
                int nElts = 0;
                List<TSymElt> list = new List<TSymElt>();
                while (nElts < DataSize)
                {
                    TSymElt elt = new TSymElt();
                    elt.Load(stream);
                    list.Add(elt);
                    nElts += elt.stnPoly + 2;
                }
                this.Elts = list.ToArray();

                return true;
            }
        }

        /// <summary>
        /// Line symbol representation (for file version 9)
        /// </summary>
        private class TLineSym : TBaseSym
        {
            public short LineColor;
            public short LineWidth;
            /// <summary>
            /// Bit flags read by CreateObject: value 1 selects round joins, 4 miter joins when 1 is
            /// clear, bevel otherwise, and 2 the pointed outline that uses DistFromStart and
            /// DistToEnd.
            /// </summary>
            public ushort LineEnds;

            public short DistFromStart;
            public short DistToEnd;

            /// <summary>
            /// MainLength, EndLength, MainGap and SecGap drive the dash layout, and a line with
            /// both gaps 0 is drawn solid. nPrimSym symbols spaced PrimSymDist apart form one group
            /// per dash cycle, and MinSym above -1 can force one group onto the longest piece.
            /// </summary>
            public short MainLength;
            public short EndLength;
            public short MainGap;
            public short SecGap;
            public short EndGap;
            public short MinSym;
            public short nPrimSym;
            public short PrimSymDist;

            /// <summary>
            /// DblMode 0 turns double lines off, 2 dashes the left side line and 3 dashes both
            /// sides; a nonzero DblFlags adds the DblFillColor stroke of width DblWidth along the
            /// centre.
            /// </summary>
            public ushort DblMode;
            public ushort DblFlags;
            public short DblFillColor;
            public short DblLeftColor;
            public short DblRightColor;
            public short DblWidth;
            public short DblLeftWidth;
            public short DblRightWidth;
            public short DblLength;
            public short DblGap;
            public short[] DblRes = new short[3];

            public ushort DecMode;
            public short DecLast;
            public short DecRes;

            public short FrColor;
            public short FrWidth;
            public short FrStyle;

            /// <summary>
            /// Sizes of the five element lists that follow, in the order main, secondary, corner,
            /// start and end, counted the same way as TPointSym.DataSize.
            /// </summary>
            public short PrimDSize;
            public short SecDSize;
            public short CornerDSize;
            public short StartDSize;
            public short EndDSize;
            public short Reserved;

            public TSymElt[] MainSymbol;
            public TSymElt[] SecondarySymbol;
            public TSymElt[] CornerSymbol;
            public TSymElt[] StartSymbol;
            public TSymElt[] EndSymbol;


            public override bool Load(Stream stream)
            {
                base.Load(stream);

                BinaryReader reader = new BinaryReader(stream);

                this.LineColor = reader.ReadInt16();
                this.LineWidth = reader.ReadInt16();
                this.LineEnds = reader.ReadUInt16();
                this.DistFromStart = reader.ReadInt16();
                this.DistToEnd = reader.ReadInt16();
                this.MainLength = reader.ReadInt16();
                this.EndLength = reader.ReadInt16();
                this.MainGap = reader.ReadInt16();
                this.SecGap = reader.ReadInt16();
                this.EndGap = reader.ReadInt16();
                this.MinSym = reader.ReadInt16();
                this.nPrimSym = reader.ReadInt16();
                this.PrimSymDist = reader.ReadInt16();

                this.DblMode = reader.ReadUInt16();
                this.DblFlags = reader.ReadUInt16();
                this.DblFillColor = reader.ReadInt16();
                this.DblLeftColor = reader.ReadInt16();
                this.DblRightColor = reader.ReadInt16();
                this.DblWidth = reader.ReadInt16();
                this.DblLeftWidth = reader.ReadInt16();
                this.DblRightWidth = reader.ReadInt16();
                this.DblLength = reader.ReadInt16();
                this.DblGap = reader.ReadInt16();
                for (int i = 0; i < this.DblRes.Length; i++)
                {
                    this.DblRes[i] = reader.ReadInt16();
                }

                this.DecMode = reader.ReadUInt16();
                this.DecLast = reader.ReadInt16();
                this.DecRes = reader.ReadInt16();

                this.FrColor = reader.ReadInt16();
                this.FrWidth = reader.ReadInt16();
                this.FrStyle = reader.ReadInt16();

                this.PrimDSize = reader.ReadInt16();
                this.SecDSize = reader.ReadInt16();
                this.CornerDSize = reader.ReadInt16();
                this.StartDSize = reader.ReadInt16();
                this.EndDSize = reader.ReadInt16();
                this.Reserved = reader.ReadInt16();

                // The five lists are read one after another with the same size-driven loop as
                // TPointSym.Load, so their order here must match the stored order; a size of 0
                // leaves an empty array, which CreateObject checks through Length.
                int nElts;
                List<TSymElt> list = new List<TSymElt>();
                for (nElts = 0; nElts < PrimDSize; )
                {
                    TSymElt elt = new TSymElt();
                    elt.Load(stream);
                    list.Add(elt);
                    nElts += elt.stnPoly + 2;
                }
                this.MainSymbol = list.ToArray();

                list = new List<TSymElt>();
                for (nElts = 0; nElts < SecDSize; )
                {
                    TSymElt elt = new TSymElt();
                    elt.Load(stream);
                    list.Add(elt);
                    nElts += elt.stnPoly + 2;
                }
                this.SecondarySymbol = list.ToArray();

                list = new List<TSymElt>();
                for (nElts = 0; nElts < CornerDSize; )
                {
                    TSymElt elt = new TSymElt();
                    elt.Load(stream);
                    list.Add(elt);
                    nElts += elt.stnPoly + 2;
                }
                this.CornerSymbol = list.ToArray();

                list = new List<TSymElt>();
                for (nElts = 0; nElts < StartDSize; )
                {
                    TSymElt elt = new TSymElt();
                    elt.Load(stream);
                    list.Add(elt);
                    nElts += elt.stnPoly + 2;
                }
                this.StartSymbol = list.ToArray();

                list = new List<TSymElt>();
                for (nElts = 0; nElts < EndDSize; )
                {
                    TSymElt elt = new TSymElt();
                    elt.Load(stream);
                    list.Add(elt);
                    nElts += elt.stnPoly + 2;
                }
                this.EndSymbol = list.ToArray();

                return true;
            }
        }

        /// <summary>
        /// Area symbol representation (for file version 9)
        /// </summary>
        private class TAreaSym : TBaseSym
        {
            public int BorderSym;
            public short FillColor;
            /// <summary>
            /// HatchMode 1 draws one hatch at HatchAngle1 and 2 adds a second hatch at HatchAngle2,
            /// both only when HatchLineWidth is above 0; StructMode 1 tiles Elts in a grid and 2 in
            /// a honeycomb, spaced by StructWidth and StructHeight.
            /// </summary>
            public short HatchMode;
            public short HatchColor;
            public short HatchLineWidth;
            public short HatchDist;
            public short HatchAngle1;
            public short HatchAngle2;
            public bool FillOn;
            public bool BorderOn;
            public short StructMode;
            public short StructWidth;
            public short StructHeight;
            public short StructAngle;
            public short Res;
            public short DataSize;
            public TSymElt[] Elts;


            public override bool Load(Stream stream)
            {
                base.Load(stream);

                BinaryReader reader = new BinaryReader(stream);

                this.BorderSym = reader.ReadInt32();
                this.FillColor = reader.ReadInt16();
                this.HatchMode = reader.ReadInt16();
                this.HatchColor = reader.ReadInt16();
                this.HatchLineWidth = reader.ReadInt16();
                this.HatchDist = reader.ReadInt16();
                this.HatchAngle1 = reader.ReadInt16();
                this.HatchAngle2 = reader.ReadInt16();
                // FillOn and BorderOn take one byte each, so StructMode starts two bytes after
                // HatchAngle2.
                this.FillOn = reader.ReadBoolean();
                this.BorderOn = reader.ReadBoolean();
                this.StructMode = reader.ReadInt16();
                this.StructWidth = reader.ReadInt16();
                this.StructHeight = reader.ReadInt16();
                this.StructAngle = reader.ReadInt16();
                this.Res = reader.ReadInt16();
                this.DataSize = reader.ReadInt16();

                // Same size-driven element loop as TPointSym.Load, bounded by DataSize.
                int nElts = 0;
                List<TSymElt> list = new List<TSymElt>();
                while (nElts < DataSize)
                {
                    TSymElt elt = new TSymElt();
                    elt.Load(stream);
                    list.Add(elt);
                    nElts += elt.stnPoly + 2;
                }
                this.Elts = list.ToArray();

                return true;
            }
        }

        /// <summary>
        /// Text symbol representation (for file version 9)
        /// </summary>
        private class TTextSym : TBaseSym
        {
            public string FontName;
            public short FontColor;
            public short FontSize;
            public short Weight;
            public bool Italic;
            public byte CharSet;
            public short CharSpace;

            public short WordSpace;
            public short Alignment;
            public short LineSpace;
            public short ParaSpace;
            public short IndentFirst;
            public short IndentOther;
            public short nTabs;
            public int[] Tabs;

            /// <summary>
            /// When LBOn is nonzero and LBWidth is above 0, CreateObject draws a bar of LBWidth
            /// height in LBColor, LBDist below each paragraph.
            /// </summary>
            public short LBOn;
            public short LBColor;
            public short LBWidth;
            public short LBDist;
            public short Res4;

            public byte FrMode;
            public byte FrLineStyle;
            public string Res2;

            public short FrLeft;
            public short FrBottom;
            public short FrRight;
            public short FrTop;
            public short FrColor;
            public short FrSize;
            public short FrWeight;
            public ushort FrItalic;
            public short FrOfX;
            public short FrOfY;


            public override bool Load(Stream stream)
            {
                base.Load(stream);

                BinaryReader reader = new BinaryReader(stream);

                // Font name uses the 32-byte length-prefixed layout, with the count in byte 0.
                byte[] str = reader.ReadBytes(32);
                this.FontName = System.Text.Encoding.ASCII.GetString(str, 1, str[0]);
                this.FontColor = reader.ReadInt16();
                this.FontSize = reader.ReadInt16();
                this.Weight = reader.ReadInt16();
                this.Italic = reader.ReadBoolean();
                this.CharSet = reader.ReadByte();
                this.CharSpace = reader.ReadInt16();
                this.WordSpace = reader.ReadInt16();
                this.Alignment = reader.ReadInt16();
                this.LineSpace = reader.ReadInt16();
                this.ParaSpace = reader.ReadInt16();
                this.IndentFirst = reader.ReadInt16();
                this.IndentOther = reader.ReadInt16();
                this.nTabs = reader.ReadInt16();
                // The tab table is a fixed block of 32 ints: the first nTabs are kept as tab stop
                // positions and the rest are read and thrown away so the next field is reached.
                // With nTabs 3, three ints are stored and 29 skipped.
                this.Tabs = new int[nTabs];
                int i;
                for (i = 0; i < this.Tabs.Length; i++)
                {
                    this.Tabs[i] = reader.ReadInt32();
                }
                for (; i < 32; i++)
                {
                    reader.ReadInt32();
                }

                this.LBOn = reader.ReadInt16();
                this.LBColor = reader.ReadInt16();
                this.LBWidth = reader.ReadInt16();
                this.LBDist = reader.ReadInt16();
                this.Res4 = reader.ReadInt16();

                this.FrMode = reader.ReadByte();
                this.FrLineStyle = reader.ReadByte();

                // A 24-byte reserved block is skipped; Res2 is set to an empty string rather than
                // built from those bytes.
                str = reader.ReadBytes(24);
                this.Res2 = "";

                this.FrLeft = reader.ReadInt16();
                this.FrBottom = reader.ReadInt16();
                this.FrRight = reader.ReadInt16();
                this.FrTop = reader.ReadInt16();
                this.FrColor = reader.ReadInt16();
                this.FrSize = reader.ReadInt16();
                this.FrWeight = reader.ReadInt16();
                this.FrItalic = reader.ReadUInt16();
                this.FrOfX = reader.ReadInt16();
                this.FrOfY = reader.ReadInt16();

                return true;
            }
        }

        /// <summary>
        /// Rectangle symbol representation (for file version 9)
        /// </summary>
        private class TRectSym : TBaseSym
        {
            public short LineColor;
            public short LineWidth;
            public short Radius;

            public ushort GridFlags;
            public short CellWidth;
            public short CellHeight;
            public short ResGridLineColor;
            public short ResGridLineWidth;
            public short UnnumCells;
            public string UnnumText;
            public short GridRes2;

            public string ResFontName;
            public short ResFontColor;
            public short ResFontSize;
            public short ResWeight;
            public short ResItalic;
            public short ResOfsX;
            public short ResOfsY;


            public override bool Load(Stream stream)
            {
                base.Load(stream);

                BinaryReader reader = new BinaryReader(stream);

                this.LineColor = reader.ReadInt16();
                this.LineWidth = reader.ReadInt16();
                this.Radius = reader.ReadInt16();
                this.GridFlags = reader.ReadUInt16();
                this.CellWidth = reader.ReadInt16();
                this.CellHeight = reader.ReadInt16();
                this.ResGridLineColor = reader.ReadInt16();
                this.ResGridLineWidth = reader.ReadInt16();
                this.UnnumCells = reader.ReadInt16();
                // UnnumText is a 4-byte length-prefixed field, so it holds at most 3 characters.
                byte[] str = reader.ReadBytes(4);
                this.UnnumText = System.Text.Encoding.ASCII.GetString(str, 1, str[0]);
                this.GridRes2 = reader.ReadInt16();

                // The font name again uses the 32-byte length-prefixed layout.
                str = reader.ReadBytes(32);
                this.ResFontName = System.Text.Encoding.ASCII.GetString(str, 1, str[0]);
                this.ResFontColor = reader.ReadInt16();
                this.ResFontSize = reader.ReadInt16();
                this.ResWeight = reader.ReadInt16();
                this.ResItalic = reader.ReadInt16();
                this.ResOfsX = reader.ReadInt16();
                this.ResOfsY = reader.ReadInt16();

                return true;
            }
        }

        /// <summary>
        /// Line text symbol representation (for file version 9)
        /// </summary>
        private class TLTextSym : TBaseSym
        {
            public string FontName;
            public short FontColor;
            public short FontSize;
            public short Weight;
            public bool Italic;
            public byte CharSet;
            public short CharSpace;
            public short WordSpace;
            public short Alignment;
            public short FrMode;
            public string FrName;
            public short FrColor;
            public short FrSize;
            public short FrWeight;
            public short FrItalic;
            public short FrOfX;
            public short FrOfY;


            public override bool Load(Stream stream)
            {
                base.Load(stream);

                BinaryReader reader = new BinaryReader(stream);

                // Font name in the same 32-byte length-prefixed layout as the text symbol.
                byte[] str = reader.ReadBytes(32);
                this.FontName = System.Text.Encoding.ASCII.GetString(str, 1, str[0]);
                this.FontColor = reader.ReadInt16();
                this.FontSize = reader.ReadInt16();
                this.Weight = reader.ReadInt16();
                this.Italic = reader.ReadBoolean();
                this.CharSet = reader.ReadByte();
                this.CharSpace = reader.ReadInt16();
                this.WordSpace = reader.ReadInt16();
                this.Alignment = reader.ReadInt16();
                // Unlike the text symbol, FrMode here is a 16-bit value and is followed directly
                // by a second 32-byte name.
                this.FrMode = reader.ReadInt16();
                str = reader.ReadBytes(32);
                this.FrName = System.Text.Encoding.ASCII.GetString(str, 1, str[0]);
                this.FrColor = reader.ReadInt16();
                this.FrSize = reader.ReadInt16();
                this.FrWeight = reader.ReadInt16();
                this.FrItalic = reader.ReadInt16();
                this.FrOfX = reader.ReadInt16();
                this.FrOfY = reader.ReadInt16();

                return true;
            }
        }

        /// <summary>
        /// Index block representation (for file version 9)
        /// </summary>
        private class TIndexBlock
        {
            // 256 indeces in a block
            public TIndex[] IndexArr = new TIndex[256];

            // Position of the next index block (if =0, this is the last block)
            public int NextBlock;


            /// <summary>
            /// A block starts with the next-block offset and then holds 256 TIndex records back to
            /// back; ReadObjects seeks to NextBlock after handling the entries, and an offset of 0
            /// ends the chain.
            /// </summary>
            public bool Load(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                this.NextBlock = reader.ReadInt32();
                for (int i = 0; i < this.IndexArr.Length; i++)
                {
                    TIndex index = new TIndex();
                    index.Load(stream);
                    this.IndexArr[i] = index;
                }
                return true;
            }
        }

        /// <summary>
        /// Index representation (for file version 9)
        /// </summary>
        private class TIndex
        {
            /// <summary>
            /// The two bounding corners come first as TCord records, then position, length, symbol
            /// number and the status bytes; ReadObjects loads an element only when Pos, Len and Sym
            /// are nonzero and Status is 1.
            /// </summary>
            public TCord LowerLeft;
            public TCord UpperRight;
            public int Pos;
            public int Len;
            public int Sym;
            public byte ObjType;
            public byte Res1;
            public byte Status;
            public byte ViewType;
            public short Color;
            public short Res2;
            public short ImpLayer;
            public short Res3;


            public bool Load(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                TCord cord = new TCord();
                cord.Load(stream);
                this.LowerLeft = cord;
                cord = new TCord();
                cord.Load(stream);
                this.UpperRight = cord;
                this.Pos = reader.ReadInt32();
                this.Len = reader.ReadInt32();
                this.Sym = reader.ReadInt32();
                this.ObjType = reader.ReadByte();
                this.Res1 = reader.ReadByte();
                this.Status = reader.ReadByte();
                this.ViewType = reader.ReadByte();
                this.Color = reader.ReadInt16();
                this.Res2 = reader.ReadInt16();
                this.ImpLayer = reader.ReadInt16();
                this.Res3 = reader.ReadInt16();

                return true;
            }
        }

        /// <summary>
        /// Element representation (for file version 9)
        /// </summary>
        private class TElement
        {
            public int Sym;
            public byte Otp;
            public byte Res0;
            // angle of element in tenths of degrees
            public short Ang;
            /// <summary>
            /// nItem is the number of TCord points read into Poly, and nText sizes the text block
            /// after them.
            /// </summary>
            public int nItem;
            public short nText;
            public short Res1;
            // only used in text symbols
            public int Col;
            public short LineWidth;
            // flags for the placement of line text on diamond points
            public short DiamFlags;

            public double Res2;
            public double Res3;

            // Element points
            public TCord[] Poly;

            // For point symbels: object number in the symbol development program
            // for text symbols: text string
            public string ExtraString = "";


            public bool Load(Stream stream)
            {
                // Unicode encoding makes ReadChars below decode UTF-16 little-endian, two bytes
                // per character; the numeric reads do not depend on the encoding.
                BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.Unicode);

                this.Sym = reader.ReadInt32();
                this.Otp = reader.ReadByte();
                this.Res0 = reader.ReadByte();
                this.Ang = reader.ReadInt16();
                this.nItem = reader.ReadInt32();
                this.nText = reader.ReadInt16();
                this.Res1 = reader.ReadInt16();
                this.Col = reader.ReadInt32();
                this.LineWidth = reader.ReadInt16();
                this.DiamFlags = reader.ReadInt16();
                this.Res2 = reader.ReadDouble();
                this.Res3 = reader.ReadDouble();

                // Poly gets exactly nItem points read in sequence; with nItem 0 it is empty, which
                // several drawing branches treat as failure.
                this.Poly = new TCord[this.nItem];

                for (int i = 0; i < this.nItem; i++)
                {
                    TCord cord = new TCord();
                    cord.Load(stream);
                    this.Poly[i] = cord;
                }

                if (nText > 0)
                {
                    // The text block holds 4 × nText UTF-16 characters, so nText 3 reads 12
                    // characters or 24 bytes; it is cut at the first NUL, and if there is none all
                    // characters are kept.
                    char[] dest = reader.ReadChars(4 * nText);

                    // zero terminated string
                    int length = dest.Length;
                    for (int i = 0; i < dest.Length; i++)
                    {
                        if (dest[i] == 0)
                        {
                            length = i;
                            break;
                        }
                    }
                    this.ExtraString = new string(dest, 0, length);
                }

                return true;
            }
        }

        /// <summary>
        /// String index block representation (for file version 9)
        /// </summary>
        private class TStringIndexBlock
        {
            // index in file
            public int FilePos;

            // 256 indeces in the block
            public TStringIndex[] Table = new TStringIndex[256];


            public bool Load(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                // ReadStrings seeks to this value after the block's 256 entries, so it links to
                // the next string index block and 0 ends the chain.
                this.FilePos = reader.ReadInt32();
                for (int i = 0; i < this.Table.Length; i++)
                {
                    TStringIndex index = new TStringIndex();
                    index.Load(stream);
                    this.Table[i] = index;
                }
                return true;
            }
        }

        /// <summary>
        /// String index representation (for file version 9)
        /// </summary>
        private class TStringIndex
        {
            // position in the file
            public int Pos;

            // length of the string, 0 for empty index
            public int Len;

            // record type
            public int RecType;

            // object number of the first object attached with a notification to this string
            public int ObjIndex;


            /// <summary>
            /// Four ints make 16 bytes per entry, so a whole block is 4 + 256 × 16 = 4100 bytes.
            /// </summary>
            public bool Load(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                this.Pos = reader.ReadInt32();
                this.Len = reader.ReadInt32();
                this.RecType = reader.ReadInt32();
                this.ObjIndex = reader.ReadInt32();
                return true;
            }
        }

        /// <summary>
        /// File string representation
        /// </summary>
        private class CustomParameterString
        {
            /// <summary>
            /// rawString holds the text up to its first NUL; firstField and the key/value list are
            /// derived from it by Load.
            /// </summary>
            private string rawString;
            private int type;
            private string firstField;
            private List<KeyValuePair<string, string>> parameters;


            public int Type
            {
                get { return type; }
            }


            public string FirstField
            {
                get { return firstField; }
            }


            /// <summary>
            /// Load string from stream
            /// </summary>
            public bool Load(Stream stream, TStringIndex tStringIndex)
            {
                // An entry with no length or position leaves Type at 0 and no parameter list is
                // created, so the indexer must not be used on such an object; ReadStrings never
                // passes these entries.
                if (tStringIndex.Len == 0 || tStringIndex.Pos == 0)
                {
                    this.rawString = "";
                    return true;
                }
                // Seeks to the absolute string position and leaves the stream there; ReadStrings
                // seeks again before reading the next block.
                stream.Seek(tStringIndex.Pos, SeekOrigin.Begin);

                string str = "";

                // StreamReader uses its default decoding, UTF-8 unless a byte order mark says
                // otherwise, and fills the buffer with up to Len characters; the text is then cut
                // at the first NUL character.
                StreamReader reader = new StreamReader(stream);
                char[] dest = new char[tStringIndex.Len];
                reader.Read(dest, 0, tStringIndex.Len);
                int length = 0;
                for (; length < dest.Length; length++)
                {
                    if (dest[length] == 0) break;
                }
                str = new string(dest, 0, length);

                this.rawString = str;

                this.type = tStringIndex.RecType;
                this.parameters = new List<KeyValuePair<string, string>>();
                // Tab separates fields: the first segment becomes FirstField, each later one is a
                // one-character key followed by its value. For Black<tab>n1<tab>k100 this gives
                // FirstField Black and the pairs n=1 and k=100; segments shorter than two
                // characters are skipped.
                string[] strSegs = this.rawString.Split(new char[] { '\t' });
                if (strSegs.Length == 0) return true;
                this.firstField = strSegs[0];

                for (int i = 1; i < strSegs.Length; i++)
                {
                    if (strSegs[i].Length < 2) continue;
                    KeyValuePair<string, string> kpr = new KeyValuePair<string, string>(strSegs[i].Substring(0, 1), strSegs[i].Substring(1));
                    this.parameters.Add(kpr);
                }

                return true;
            }


            /// <summary>
            /// Linear search that returns the value of the first pair with the given one-character
            /// key, or null when none matches; later duplicates are never returned.
            /// </summary>
            public string this[string key]
            {
                get
                {
                    for (int i = 0; i < parameters.Count; i++)
                    {
                        KeyValuePair<string, string> kpr = parameters[i];
                        if (kpr.Key == key)
                            return parameters[i].Value;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Local class for map colors representation
        /// </summary>
        private class CustomColor
        {
            // number from map file
            private short num;
            // color value
            private Color color;
            // color component values in percents
            private double c, m, y, k, t;
            /// <summary>
            /// Set only when the string has a t parameter; GetColor then builds a color with alpha
            /// if t is below 100.
            /// </summary>
            private bool isTransparent;


            public CustomColor()
            {
                this.isTransparent = false;
            }


            public short Num
            {
                get { return num; }
            }


            public Color Color
            {
                get { return color; }
            }


            /// <summary>
            /// Load color from string
            /// </summary>
            public bool Load(CustomParameterString str)
            {
                // Only strings of record type 9 describe colors; LoadColors already filters on
                // that type.
                if (str.Type != 9) return false;

                // Every component is optional: a missing key keeps the field's default of 0, so a
                // string without n gets color number 0.
                string valueStr = str["n"];
                if (valueStr != null)
                {
                    num = Convert.ToInt16(valueStr);
                }

                valueStr = str["c"];
                double value;
                if (valueStr != null)
                {
                    // Parsed with the invariant culture, so the decimal separator is always a
                    // point.
                    value = Convert.ToDouble(valueStr, CultureInfo.InvariantCulture);
                    c = value;
                }

                valueStr = str["m"];
                if (valueStr != null)
                {
                    value = Convert.ToDouble(valueStr, CultureInfo.InvariantCulture);
                    m = value;
                }

                valueStr = str["y"];
                if (valueStr != null)
                {
                    value = Convert.ToDouble(valueStr, CultureInfo.InvariantCulture);
                    y = value;
                }

                valueStr = str["k"];
                if (valueStr != null)
                {
                    value = Convert.ToDouble(valueStr, CultureInfo.InvariantCulture);
                    k = value;
                }

                valueStr = str["t"];
                if (valueStr != null)
                {
                    value = Convert.ToDouble(valueStr, CultureInfo.InvariantCulture);
                    t = value;
                    this.isTransparent = true;
                }

                color = this.GetColor();

                return true;
            }


            /// <summary>
            /// Get color from the color values
            /// </summary>
            private Color GetColor()
            {
                // Converts CMYK percentages to RGB: each channel is (1 − (component × (1 − K) +
                // K)) × 255, which equals (1 − component)(1 − K) × 255. For c 100 and m, y, k 0
                // this gives r 0, g 255, b 255; k 100 alone gives black.
                Color color;
                byte r, g, b, a;
                double dblC, dblM, dblY, dblK;
                double dblR, dblG, dblB, dblA;

                dblC = c / 100d;
                dblM = m / 100d;
                dblY = y / 100d;
                dblK = k / 100d;
                // Alpha comes from t: t 50 gives 127.5, which Math.Round with its default
                // round-half-to-even makes 128.
                dblA = t / 100d;

                dblR = dblC * (1d - dblK) + dblK;
                dblG = dblM * (1d - dblK) + dblK;
                dblB = dblY * (1d - dblK) + dblK;

                dblA *= 255d;
                dblR = (1d - dblR) * 255d;
                dblG = (1d - dblG) * 255d;
                dblB = (1d - dblB) * 255d;

                a = (byte)Math.Round(dblA);
                r = (byte)Math.Round(dblR);
                g = (byte)Math.Round(dblG);
                b = (byte)Math.Round(dblB);

                // A t of 100 or more, or no t at all, gives an opaque color through FromRgb.
                if (this.isTransparent && t < 100)
                {
                    color = Color.FromArgb(a, r, g, b);
                }
                else
                {
                    color = Color.FromRgb(r, g, b);
                }

                return color;
            }
        }

        #endregion


        #region Private fields

        /// <summary>
        /// LoadFile fills all five and CleanUp nulls them; the lookups below read them without null
        /// checks and are reached only after a successful load.
        /// </summary>
        private TFileHeader header;
        private List<TBaseSym> symbols;
        private List<TElement> objects;
        private List<CustomParameterString> strings;
        private List<CustomColor> colors;

        #endregion

        #region Constructor and init functions

        public Ocd9FileReader()
        {
            // Starts unloaded, so the version, scale and map methods return their defaults until
            // LoadFile succeeds.
            this.CleanUp();
        }


        /// <summary>
        /// Set class to initial state
        /// </summary>
        public override void CleanUp()
        {
            this.header = null;
            this.symbols = null;
            this.objects = null;
            this.strings = null;
            this.colors = null;
            // IsLoaded is the only flag that CreateMap and the getters test before using the
            // collections.
            IsLoaded = false;
        }


        /// <summary>
        /// Load .ocd file version 9 from stream
        /// </summary>
        public override bool LoadFile(Stream stream)
        {
            // Any earlier load is dropped first, so a failed call leaves no stale data behind.
            this.CleanUp();

            this.header = new TFileHeader();
            // The header is read at the stream's current position; all later reads seek to
            // absolute offsets taken from it.
            bool retval = this.header.Load(stream);

            if (retval == false)
            {
                this.CleanUp();
                // The stream is closed on both the failure and the success path, so the caller
                // cannot use it after LoadFile returns.
                stream.Close();
                return false;
            }

            // Order matters only for the colors, which are built from the strings list; each of
            // the three readers seeks to its own start offset and does not rely on where the
            // previous one stopped.
            this.symbols = this.ReadSymbols(stream);
            this.objects = this.ReadObjects(stream);
            this.strings = this.ReadStrings(stream);
            this.colors = this.LoadColors(strings);

            stream.Close();
            // IsLoaded is set only after every list has been filled.
            IsLoaded = true;
            return true;
        }

        #endregion


        #region Properties

        /// <summary>
        /// Returns .ocd file version number
        /// </summary>
        public override int GetMainVersion()
        {
            if (IsLoaded == false)
            {
                return 0;
            }

            return this.header.Version;
        }


        /// <summary>
        /// Returns .ocd file subversion number
        /// </summary>
        public override int GetSubVersion()
        {
            if (IsLoaded == false)
            {
                return 0;
            }

            return this.header.Subversion;
        }


        /// <summary>
        /// Returns .ocd file scale (1:5000 for example)
        /// </summary>
        public override double GetScale()
        {
            if (!IsLoaded)
            {
                return 0;
            }

            // Takes the first string of record type 1039 and parses its m parameter; m 15000
            // returns 15000, while a missing string or an empty or unparsable value gives 0.
            CustomParameterString str = this.GetString(1039); // scale value really
            if (str == null)
            {
                return 0;
            }
            string sValue = str["m"];
            if (sValue == null || sValue == "")
            {
                return 0;
            }
            double value = 0;
            // AllowThousands with the invariant culture also accepts a value such as 15,000.
            if (double.TryParse(sValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value) == false)
            {
                return 0;
            }

            return value;
        }


        // deduce map string by its code
        private CustomParameterString GetString(int code)
        {
            // Returns the first string with the given record type; later strings of the same type
            // are never found here.
            for (int i = 0; i < strings.Count; i++)
            {
                if (strings[i].Type == code)
                    return strings[i];
            }
            return null;
        }

        #endregion


        #region Public methods

        /// <summary>
        /// Create XAML representation of the map
        /// </summary>
        public override FrameworkElement CreateMap()
        {
            if (IsLoaded == false)
            {
                return null;
            }

            // Objects are drawn into this inner canvas in file-derived coordinates; the outer
            // canvas later shifts it so the union of all object bounds starts at (0, 0).
            Canvas canvas = new Canvas();

            Rect mapRect = new Rect();
            // firstRect stays false until an object yields a rect of positive width and height;
            // that rect seeds the union so the default Rect at the origin cannot stretch the map
            // extent toward (0, 0).
            bool firstRect = false;

            for (int i = 0; i < objects.Count; i++)
            {
                Rect rect;
                // The return value is ignored and only the bounds count; Rect.Empty has negative
                // infinite width, so elements that drew nothing, and zero-area rects, are left out
                // of the union.
                this.CreateObject(objects[i], canvas, out rect);
                if (rect.Width > 0 && rect.Height > 0)
                {
                    if (firstRect)
                    {
                        mapRect = Rect.Union(mapRect, rect);
                    }
                    else
                    {
                        mapRect = rect;
                        firstRect = true;
                    }
                }
            }

            Canvas retval = new Canvas();
            retval.Background = Brushes.White;
            // If no object yields a positive-area rect, mapRect stays the default zero Rect and
            // the result is an empty 0 × 0 canvas.
            retval.Width = mapRect.Width;
            retval.Height = mapRect.Height;

            // Example: a union at (−50, −300) of size 400 × 280 gives an outer canvas of 400 × 280
            // with the inner canvas at Left 50 and Top 300.
            Canvas.SetLeft(canvas, -mapRect.Left);
            Canvas.SetTop(canvas, -mapRect.Top);
            retval.Children.Add(canvas);

            return retval;
        }


        /// <summary>
        /// Create one element of the map
        /// </summary>
        private bool CreateObject(TElement element, Canvas parent, out Rect rect)
        {
            // Draws one element into parent and reports its bounds in rect, which stays Rect.Empty
            // when nothing added bounds. Returns false when the symbol is missing, needed points
            // are absent or the symbol type is not handled, and true when something was drawn or
            // the element is skipped on purpose; subtractStrokeWidth is passed as false to every
            // CreatePointSymbol and CreateElementsGroup call here.
            bool subtractStrokeWidth = false;

            rect = Rect.Empty;

            // get symbol by number
            TBaseSym symbol = GetSymbolByNum(element.Sym);
            if (symbol == null) return false;

            // Elements whose symbol has Status 2 are skipped but reported as handled, with rect
            // left empty.
            if (symbol.Status == 2) return true;

            // create the map representation depending on symbol type
            if (symbol is TPointSym)
            {
                TPointSym pointSym = (TPointSym)symbol;

                FrameworkElement symbolControl = this.CreatePointSymbol(pointSym.Elts, subtractStrokeWidth);
                if (symbolControl == null) return false;

                if (element.Poly.Length <= 0) return false;

                // The extent of the symbol's own elements is taken in symbol coordinates, then
                // rotated and moved to the element's first point so it matches where the control
                // lands.
                rect = GetExtent(pointSym.Elts);

                Panel.SetZIndex(symbolControl, this.GetColorDepth(OcdBaseFileReader.GetMainColorNum(pointSym.Elts)));
                // Only the first point of Poly is used; Y is negated on every placement in this
                // method because canvas Y grows downward.
                Canvas.SetLeft(symbolControl, OcdBaseFileReader.GetLength(element.Poly[0].XPos));
                Canvas.SetTop(symbolControl, -OcdBaseFileReader.GetLength(element.Poly[0].YPos));
                if (element.Ang != 0)
                {
                    // Ang is in tenths of degrees and negated for the canvas, so Ang 450 gives a
                    // −45° RotateTransform; as a LayoutTransform it also changes the control's
                    // layout box.
                    RotateTransform rt = new RotateTransform(-element.Ang * 0.1);
                    symbolControl.LayoutTransform = rt;
                    rect.Transform(rt.Value);
                }
                parent.Children.Add(symbolControl);

                rect.Offset(OcdBaseFileReader.GetLength(element.Poly[0].XPos), -OcdBaseFileReader.GetLength(element.Poly[0].YPos));
            }
            else if (symbol is TLineSym)
            {
                TLineSym lineSym = (TLineSym)symbol;

                // A line without points fails, while a path of zero length succeeds without
                // drawing anything.
                if (element.Poly.Length == 0) return false;

                // drawMain records that the solid body is already drawn, so the symbol branch
                // below does not add a dashed body on top.
                bool drawMain = false;

                OcdPathHelper pathHelper = new OcdPathHelper(element.Poly);
                if (pathHelper.Length == 0) return true;

                // single line
                if (lineSym.MainGap == 0 && lineSym.SecGap == 0)
                {
                    // With both gaps 0 the line is continuous and gets either a filled pointed
                    // outline or a plain stroked path, never both.
                    bool pointedDrawn = false;

                    // pointed line ends
                    if ((lineSym.LineEnds & 2) == 2)
                    {
                        // The pointed outline needs bit 2 and at least one nonzero taper distance;
                        // otherwise the plain stroke below is drawn.
                        if (lineSym.DistFromStart != 0 || lineSym.DistToEnd != 0)
                        {
                            // The outline from GetPointedPath is given a Fill and no Stroke, so
                            // its shape alone carries the line width.
                            PathFigure pathFigure = pathHelper.GetPointedPath(OcdBaseFileReader.GetLength(lineSym.LineWidth),
                                OcdBaseFileReader.GetLength(lineSym.DistFromStart), OcdBaseFileReader.GetLength(lineSym.DistToEnd));
                            PathGeometry pathGeometry = new PathGeometry(new PathFigure[] { pathFigure });
                            Path path = new Path();
                            path.Data = pathGeometry;
                            path.Fill = new SolidColorBrush(GetColor(lineSym.LineColor));
                            path.StrokeLineJoin = PenLineJoin.Bevel;
                            if ((lineSym.LineEnds & 1) == 1)
                            {
                                path.StrokeLineJoin = PenLineJoin.Round;
                            }
                            else if ((lineSym.LineEnds & 4) == 4)
                            {
                                path.StrokeLineJoin = PenLineJoin.Miter;
                            }
                            Panel.SetZIndex(path, this.GetColorDepth(lineSym.LineColor));
                            parent.Children.Add(path);
                            // The black pen of line width exists only so GetRenderBounds includes
                            // the stroke in the bounds; it is never drawn.
                            Pen pen = new Pen(Brushes.Black, OcdBaseFileReader.GetLength(lineSym.LineWidth));
                            rect = Rect.Union(rect, pathGeometry.GetRenderBounds(pen));

                            pointedDrawn = true;
                        }
                    }

                    if (!pointedDrawn)
                    {
                        PathFigure pf = pathHelper.GetPathFigure();
                        PathGeometry pg = new PathGeometry(new PathFigure[] { pf });
                        Path p = new Path();
                        p.Data = pg;
                        p.Stroke = new SolidColorBrush(GetColor(lineSym.LineColor));
                        p.StrokeThickness = OcdBaseFileReader.GetLength(lineSym.LineWidth);
                        // Bevel is the default join; bit 1 of LineEnds picks Round and, when bit 1
                        // is clear, bit 4 picks Miter.
                        p.StrokeLineJoin = PenLineJoin.Bevel;
                        if ((lineSym.LineEnds & 1) == 1)
                        {
                            p.StrokeLineJoin = PenLineJoin.Round;
                        }
                        else if ((lineSym.LineEnds & 4) == 4)
                        {
                            p.StrokeLineJoin = PenLineJoin.Miter;
                        }
                        Panel.SetZIndex(p, this.GetColorDepth(lineSym.LineColor));
                        parent.Children.Add(p);
                        Pen pen2 = new Pen(Brushes.Black, OcdBaseFileReader.GetLength(lineSym.LineWidth));
                        rect = Rect.Union(rect, pg.GetRenderBounds(pen2));
                    }

                    drawMain = true;
                }

                // line with symbols
                if ((lineSym.MainSymbol.Length > 0) || (lineSym.MainGap != 0) || (lineSym.SecGap != 0))
                {
                    // The path is split at its corners and every piece gets its own dash layout;
                    // the longest piece is found first because only it may be forced to carry a
                    // symbol group.
                    List<OcdPathHelper> pathParts = pathHelper.SplitByCorner();
                    double longestPiece = 0;
                    for (int i = 0; i < pathParts.Count; i++)
                    {
                        double partLength = pathParts[i].Length;
                        longestPiece = Math.Max(longestPiece, partLength);
                    }

                    for (int k = 0; k < pathParts.Count; k++)
                    {
                        // Lengths are converted again for each piece because the code below may
                        // rescale them to fit that piece exactly.
                        double tMainLength = OcdBaseFileReader.GetLength(lineSym.MainLength);
                        double tEndLength = OcdBaseFileReader.GetLength(lineSym.EndLength);
                        double tGap = OcdBaseFileReader.GetLength(lineSym.MainGap);
                        double tSecGap = OcdBaseFileReader.GetLength(lineSym.SecGap);
                        double curLength = pathParts[k].Length;
                        double primSymDist = OcdBaseFileReader.GetLength(lineSym.PrimSymDist);

                        // segNum counts full main dashes between the two end dashes, and −1 means
                        // no symbol group; speclen is how much shorter an end dash is than a main
                        // dash and later becomes the dash offset.
                        int segNum = -1;
                        double speclen = tMainLength - tEndLength;

                        bool isLineWrapped = true;

                        if (tMainLength > 0)
                        {
                            // When two end dashes do not fit, the piece becomes one dash pair
                            // around a single gap and the secondary gap is dropped.
                            double remainder = curLength - tEndLength * 2;
                            if (remainder <= 0)
                            {
                                tEndLength = (curLength - tGap) / 2;
                                tMainLength = curLength;
                                segNum = 0;
                                speclen = tMainLength - tEndLength;
                                tSecGap = 0;
                                // When the original end length alone reaches the piece length, no
                                // group is placed, and the dash pattern is dropped for this piece
                                // if the symbol has main symbols or the piece is not the longest.
                                if (OcdBaseFileReader.GetLength(lineSym.EndLength) >= curLength)
                                {
                                    segNum = -1;
                                    if ((lineSym.MainSymbol.Length > 0) ||
                                        (Math.Abs(longestPiece - curLength) >= 0.5))
                                        isLineWrapped = false;
                                }
                            }
                            else
                            {
                                // Otherwise segNum is rounded and the main length rescaled so end
                                // + gap + segNum × (main + gap) + end fills the piece, less
                                // 0.0001. Example: piece 20, main 4, end 2, gap 1 gives remainder
                                // 16, ratio 0.5, segNum round(3.1) = 3, main ≈ 4, end ≈ 2, and
                                // 2+1+4+1+4+1+4+1+2 = 20.
                                double ratio = tEndLength / tMainLength;
                                segNum = (int)Math.Round((remainder - tGap) / (tMainLength + tGap) + 0.1);
                                tMainLength = (curLength - (segNum + 1) * tGap) / (2 * ratio + segNum) - 0.0001;
                                tEndLength = ratio * tMainLength;
                                speclen = tMainLength - tEndLength;
                            }
                        }
                        // A secondary gap as long as the main dash or longer is ignored.
                        if (tSecGap >= tMainLength) tSecGap = 0;

                        // On the longest piece (within 0.5), with MinSym above −1 and no group
                        // planned, one group is forced, and the end length is cut, never below 0,
                        // so nPrimSym symbols fit. Example: piece 10, three symbols 3 apart, end
                        // 5: 5 + 6 > 10, so end becomes (10 − 6) / 2 = 2.
                        if ((Math.Abs(longestPiece - curLength) < 0.5) && (lineSym.MinSym > -1) && segNum == -1)
                        {
                            segNum = 0;
                            if (tEndLength + (lineSym.nPrimSym - 1) * primSymDist > curLength)
                                tEndLength = Math.Max(0, (curLength - (lineSym.nPrimSym - 1) * primSymDist) / 2);
                        }

                        // draw line represented with dashes
                        if (!drawMain)
                        {
                            Path path = new Path();
                            PathFigure pathFigure = pathParts[k].GetPathFigure();
                            PathGeometry pathGeometry = new PathGeometry(new PathFigure[] { pathFigure });
                            path.Data = pathGeometry;
                            path.Stroke = new SolidColorBrush(GetColor(lineSym.LineColor));
                            path.StrokeThickness = OcdBaseFileReader.GetLength(lineSym.LineWidth);

                            double t, t1;
                            // When isLineWrapped is false the piece is stroked solid, without a
                            // dash array.
                            if (isLineWrapped)
                            {
                                if (lineSym.SecGap > 0)
                                {
                                    // With a secondary gap each main dash splits into two halves
                                    // around it, giving the pattern half, secondary gap, half,
                                    // main gap; main 4 with a secondary gap of 1 gives halves of
                                    // 1.5.
                                    t = 0.5 * (tMainLength - tSecGap);
                                    t1 = tSecGap;
                                    double t2 = tGap;
                                    // WPF measures dash arrays and dash offsets in multiples of
                                    // StrokeThickness, so every length is divided by the line
                                    // width.
                                    path.StrokeDashArray = new DoubleCollection(new double[]{
                                            t / OcdBaseFileReader.GetLength(lineSym.LineWidth),
                                            t1 / OcdBaseFileReader.GetLength(lineSym.LineWidth),
                                            t  / OcdBaseFileReader.GetLength(lineSym.LineWidth),
                                            t2 / OcdBaseFileReader.GetLength(lineSym.LineWidth)});
                                }
                                else
                                {
                                    t1 = tGap;
                                    path.StrokeDashArray = new DoubleCollection(new double[]{
                                            tMainLength / OcdBaseFileReader.GetLength(lineSym.LineWidth),
                                            t1 / OcdBaseFileReader.GetLength(lineSym.LineWidth)});
                                }
                                // Shifting the pattern by speclen makes the first visible dash
                                // end-length long: a main dash entered speclen in leaves main −
                                // speclen, which is the end length.
                                path.StrokeDashOffset = speclen / OcdBaseFileReader.GetLength(lineSym.LineWidth);
                            }

                            // Square caps at the inner ends of split pieces extend each piece by
                            // half the line width so neighbouring pieces join at the corner; the
                            // outer ends of the whole line keep the flat default cap.
                            if (k > 0)
                            {
                                path.StrokeStartLineCap = PenLineCap.Square;
                            }
                            if (k < pathParts.Count - 1)
                            {
                                path.StrokeEndLineCap = PenLineCap.Square;
                            }
                            path.StrokeLineJoin = PenLineJoin.Bevel;
                            if ((lineSym.LineEnds & 1) == 1)
                            {
                                path.StrokeLineJoin = PenLineJoin.Round;
                            }
                            else if ((lineSym.LineEnds & 4) == 4)
                            {
                                path.StrokeLineJoin = PenLineJoin.Miter;
                            }
                            Panel.SetZIndex(path, this.GetColorDepth(lineSym.LineColor));
                            parent.Children.Add(path);
                            Pen pen = new Pen(Brushes.Black, OcdBaseFileReader.GetLength(lineSym.LineWidth));
                            rect = Rect.Union(rect, pathGeometry.GetRenderBounds(pen));
                        }

                        // draw symbols on the line
                        double dist = tEndLength + tGap;
                        // The first group starts one end dash plus one gap into the piece; up to
                        // segNum + 1 groups are placed, and the loop stops early once a whole
                        // group of nPrimSym symbols would run past the piece end.
                        for (int i = 0; i < segNum + 1; i++)
                        {
                            if (dist + (lineSym.nPrimSym - 1) * primSymDist > curLength)
                            {
                                break;
                            }
                            {
                                for (int j = 0; j < lineSym.nPrimSym; j++)
                                {
                                    double angle = 0;

                                    // here the symbol paralleling the line path, see ISOM 3.1


                                    Point pt = pathParts[k].GetPointAtDistance(dist);

                                    // The angle at that distance is turned from radians into
                                    // degrees, so the symbol follows the path direction.
                                    angle = pathParts[k].GetAngleAtDistance(dist) / Math.PI * 180;

                                    // A new control is built for each placed symbol because a WPF
                                    // element can have only one parent.
                                    FrameworkElement symbolControl = this.CreatePointSymbol(lineSym.MainSymbol, subtractStrokeWidth);
                                    RotateTransform rt = new RotateTransform(angle);
                                    symbolControl.LayoutTransform = rt;
                                    Rect r = GetExtent(lineSym.MainSymbol);
                                    r.Transform(rt.Value);
                                    r.Offset(pt.X, pt.Y);
                                    rect = Rect.Union(rect, r);
                                    Canvas.SetLeft(symbolControl, pt.X);
                                    Canvas.SetTop(symbolControl, pt.Y);
                                    Panel.SetZIndex(symbolControl, this.GetColorDepth(OcdBaseFileReader.GetMainColorNum(lineSym.MainSymbol)));
                                    parent.Children.Add(symbolControl);

                                    dist += primSymDist;
                                }
                                // Inside the group the cursor already moved nPrimSym ×
                                // PrimSymDist, so this step makes the net advance per group main +
                                // gap and each group sits at the same point of its dash cycle.
                                dist += tMainLength + tGap - lineSym.nPrimSym * primSymDist;
                            }
                        }
                    }
                }

                // place symbols in the corners of the path ('intermediate symbols' in the ISOM)
                if (lineSym.CornerSymbol.Length > 0)
                {
                    // Corner symbols go at segment starts flagged as corners, and at the end of
                    // the last segment when its end is flagged; an end flag on any other segment
                    // is skipped.
                    for (int i = 0; i < pathHelper.OcdSegments.Count; i++)
                    {
                        Point pt;
                        double angle = 0;
                        if (pathHelper.OcdSegments[i].IsStartCornerPoint == true)
                        {
                            pt = pathHelper.OcdSegments[i].Start;
                            angle = pathHelper.OcdSegments[i].GetAngleAtStart(true) / Math.PI * 180;
                        }
                        else if (pathHelper.OcdSegments[i].IsEndCornerPoint == true && i == (pathHelper.OcdSegments.Count - 1))
                        {
                            pt = pathHelper.OcdSegments[i].End;
                            angle = pathHelper.OcdSegments[i].GetAngleAtEnd(true) / Math.PI * 180;
                        }
                        else
                        {
                            continue;
                        }
                        FrameworkElement symbolControl = this.CreatePointSymbol(lineSym.CornerSymbol, subtractStrokeWidth);
                        RotateTransform rt = new RotateTransform(angle);
                        symbolControl.LayoutTransform = rt;
                        Rect r = GetExtent(lineSym.CornerSymbol);
                        r.Transform(rt.Value);
                        r.Offset(pt.X, pt.Y);
                        rect = Rect.Union(rect, r);
                        Canvas.SetLeft(symbolControl, pt.X);
                        Canvas.SetTop(symbolControl, pt.Y);
                        Panel.SetZIndex(symbolControl, this.GetColorDepth(OcdBaseFileReader.GetMainColorNum(lineSym.CornerSymbol)));
                        parent.Children.Add(symbolControl);
                    }
                }

                // draw the end symbol
                if ((lineSym.EndSymbol.Length > 0) && (pathHelper.OcdSegments.Count > 0))
                {
                    // The end symbol sits on the path's end point, rotated by the angle at the end
                    // of the last segment; with no segments nothing is drawn.
                    double angle = pathHelper.OcdSegments[pathHelper.OcdSegments.Count - 1].GetAngleAtEnd(false) / Math.PI * 180;

                    Point pt = pathHelper.End;
                    FrameworkElement symbolControl = this.CreatePointSymbol(lineSym.EndSymbol, subtractStrokeWidth);
                    RotateTransform rt = new RotateTransform(angle);
                    symbolControl.LayoutTransform = rt;
                    Rect r = GetExtent(lineSym.EndSymbol);
                    r.Transform(rt.Value);
                    r.Offset(pt.X, pt.Y);
                    rect = Rect.Union(rect, r);
                    Canvas.SetLeft(symbolControl, pt.X);
                    Canvas.SetTop(symbolControl, pt.Y);
                    Panel.SetZIndex(symbolControl, this.GetColorDepth(OcdBaseFileReader.GetMainColorNum(lineSym.EndSymbol)));
                    parent.Children.Add(symbolControl);
                }

                // draw the start symbol
                if ((lineSym.StartSymbol.Length > 0) && (pathHelper.OcdSegments.Count > 0))
                {
                    // The start symbol mirrors the end symbol, using the first segment's start
                    // angle and the path's start point.
                    double angle = pathHelper.OcdSegments[0].GetAngleAtStart(false) / Math.PI * 180;

                    Point pt = pathHelper.Start;
                    FrameworkElement symbolControl = this.CreatePointSymbol(lineSym.StartSymbol, subtractStrokeWidth);
                    RotateTransform rt = new RotateTransform(angle);
                    symbolControl.LayoutTransform = rt;
                    Rect r = GetExtent(lineSym.StartSymbol);
                    r.Transform(rt.Value);
                    r.Offset(pt.X, pt.Y);
                    rect = Rect.Union(rect, r);
                    Canvas.SetLeft(symbolControl, pt.X);
                    Canvas.SetTop(symbolControl, pt.Y);
                    Panel.SetZIndex(symbolControl, this.GetColorDepth(OcdBaseFileReader.GetMainColorNum(lineSym.StartSymbol)));
                    parent.Children.Add(symbolControl);
                }

                // draw double lines
                if (lineSym.DblMode != 0)
                {
                    // draw central line (the background of the 'double line' symbol)
                    if (lineSym.DblFlags != 0)
                    {
                        // The fill stroke follows the centre path with width DblWidth; the side
                        // lines below are offset from that same path.
                        PathFigure pf = pathHelper.GetPathFigure();
                        PathGeometry pg = new PathGeometry(new PathFigureCollection(new PathFigure[] { pf }));
                        Path p = new Path();
                        p.Stroke = new SolidColorBrush(GetColor(lineSym.DblFillColor));
                        p.StrokeThickness = OcdBaseFileReader.GetLength(lineSym.DblWidth);
                        p.Data = pg;
                        Panel.SetZIndex(p, this.GetColorDepth(lineSym.DblFillColor));
                        parent.Children.Add(p);
                        Pen pen = new Pen(Brushes.Black, OcdBaseFileReader.GetLength(lineSym.DblWidth));
                        rect = Rect.Union(rect, pg.GetRenderBounds(pen));
                    }

                    // draw left line
                    if (lineSym.DblLeftWidth > 0)
                    {
                        // The left line is shifted by half the fill width plus half its own width,
                        // so its inner edge meets the fill's edge; DblWidth 40 and DblLeftWidth 10
                        // give a shift of 25 before conversion, and the right line uses the
                        // negated shift.
                        PathFigure pf = pathHelper.GetShiftedPath(
                            OcdBaseFileReader.GetLength(lineSym.DblWidth / 2 + lineSym.DblLeftWidth / 2));
                        PathGeometry pg = new PathGeometry(new PathFigureCollection(new PathFigure[] { pf }));
                        Path p = new Path();
                        p.Stroke = new SolidColorBrush(GetColor(lineSym.DblLeftColor));
                        p.StrokeThickness = OcdBaseFileReader.GetLength(lineSym.DblLeftWidth);
                        p.Data = pg;
                        // The left line is dashed in modes 2 and 3 and the right line only in mode
                        // 3; dash lengths are again divided by the stroke width.
                        if (lineSym.DblMode == 2 || lineSym.DblMode == 3)
                        {
                            p.StrokeDashArray = new DoubleCollection(new double[] {
                                OcdBaseFileReader.GetLength(lineSym.DblLength) 
                                    / OcdBaseFileReader.GetLength(lineSym.DblLeftWidth), 
                                    OcdBaseFileReader.GetLength(lineSym.DblGap) / OcdBaseFileReader.GetLength(lineSym.DblLeftWidth) });
                        }
                        Panel.SetZIndex(p, this.GetColorDepth(lineSym.DblLeftColor));
                        parent.Children.Add(p);
                        Pen pen = new Pen(Brushes.Black, OcdBaseFileReader.GetLength(lineSym.DblLeftWidth));
                        rect = Rect.Union(rect, pg.GetRenderBounds(pen));
                    }

                    // draw right line
                    if (lineSym.DblRightWidth > 0)
                    {
                        PathFigure pf = pathHelper.GetShiftedPath(
                            -OcdBaseFileReader.GetLength(lineSym.DblWidth / 2 + lineSym.DblRightWidth / 2));
                        PathGeometry pg = new PathGeometry(new PathFigureCollection(new PathFigure[] { pf }));
                        Path p = new Path();
                        p.Stroke = new SolidColorBrush(GetColor(lineSym.DblRightColor));
                        p.StrokeThickness = OcdBaseFileReader.GetLength(lineSym.DblRightWidth);
                        p.Data = pg;
                        if (lineSym.DblMode == 3)
                        {
                            p.StrokeDashArray = new DoubleCollection(new double[] {
                                OcdBaseFileReader.GetLength(lineSym.DblLength) 
                                    / OcdBaseFileReader.GetLength(lineSym.DblRightWidth), 
                                OcdBaseFileReader.GetLength(lineSym.DblGap) / OcdBaseFileReader.GetLength(lineSym.DblRightWidth) });
                        }
                        Panel.SetZIndex(p, this.GetColorDepth(lineSym.DblRightColor));
                        parent.Children.Add(p);
                        Pen pen = new Pen(Brushes.Black, OcdBaseFileReader.GetLength(lineSym.DblRightWidth));
                        rect = Rect.Union(rect, pg.GetRenderBounds(pen));
                    }
                }
            }
            else if (symbol is TAreaSym)
            {
                TAreaSym areaSym = (TAreaSym)symbol;

                // One geometry from the element's polygon serves fill, hatches and structure, and
                // its Bounds become the reported rect even when nothing is drawn.
                Geometry areaForBackground = OcdBaseFileReader.GetAreaGeometry(element.Poly);

                rect = areaForBackground.Bounds;

                // create area background
                if (areaSym.FillOn)
                {
                    // Each layer is a separate child with a z-index from its own color, so color
                    // order, not drawing order, decides stacking.
                    Color bgcolor = GetColor(areaSym.FillColor);
                    Brush bgbrush = new SolidColorBrush(bgcolor);
                    Path p = new Path();
                    p.Fill = bgbrush;
                    p.Data = areaForBackground;
                    Panel.SetZIndex(p, this.GetColorDepth(areaSym.FillColor));
                    parent.Children.Add(p);
                }

                // create hatch
                if (areaSym.HatchMode == 1 && areaSym.HatchLineWidth > 0)
                {
                    // single color hatch
                    HatchedArea hba = new HatchedArea();
                    hba.HatchLineWidth = OcdBaseFileReader.GetLength(areaSym.HatchLineWidth);
                    hba.HatchLineSpacing = OcdBaseFileReader.GetLength(areaSym.HatchDist);
                    hba.SpacingMode = SpacingMode.Absolute;
                    hba.HatchColor = GetColor(areaSym.HatchColor);
                    // Rotation is Ang plus the hatch angle, both in tenths of degrees, minus 900,
                    // then negated: Ang 0 with HatchAngle1 900 gives 0°, with 450 gives +45°.
                    hba.FillTransform = new RotateTransform(-0.1 * (element.Ang + areaSym.HatchAngle1 - 900));
                    hba.Data = areaForBackground;
                    Panel.SetZIndex(hba, this.GetColorDepth(areaSym.HatchColor));
                    parent.Children.Add(hba);
                }
                if (areaSym.HatchMode == 2 && areaSym.HatchLineWidth > 0)
                {
                    // pattern of two orthogonal color hatches 
                    HatchedArea hba = new HatchedArea();
                    hba.HatchLineWidth = OcdBaseFileReader.GetLength(areaSym.HatchLineWidth);
                    hba.HatchLineSpacing = OcdBaseFileReader.GetLength(areaSym.HatchDist);
                    hba.SpacingMode = SpacingMode.Absolute;
                    hba.HatchColor = GetColor(areaSym.HatchColor);
                    hba.FillTransform = new RotateTransform(-0.1 * (element.Ang + areaSym.HatchAngle1 - 900));
                    hba.Data = areaForBackground;
                    Panel.SetZIndex(hba, this.GetColorDepth(areaSym.HatchColor));
                    parent.Children.Add(hba);
                    // Mode 2 keeps the first hatch and adds a second one at HatchAngle2 with the
                    // same width, spacing and color.
                    hba = new HatchedArea();
                    hba.HatchLineWidth = OcdBaseFileReader.GetLength(areaSym.HatchLineWidth);
                    hba.HatchLineSpacing = OcdBaseFileReader.GetLength(areaSym.HatchDist);
                    hba.SpacingMode = SpacingMode.Absolute;
                    hba.HatchColor = GetColor(areaSym.HatchColor);
                    hba.FillTransform = new RotateTransform(-0.1 * (element.Ang + areaSym.HatchAngle2 - 900));
                    hba.Data = areaForBackground;
                    Panel.SetZIndex(hba, this.GetColorDepth(areaSym.HatchColor));
                    parent.Children.Add(hba);
                }

                // create textured background
                if (areaSym.StructMode == 1 && areaSym.Elts.Length > 0)
                {
                    TiledArea ta = new TiledArea();
                    // The symbol's elements become the tile drawing, spaced at the struct size
                    // times 1.08 and rotated by StructAngle in tenths of degrees, negated.
                    ta.TargetDrawing = this.CreateElementsGroup(areaSym.Elts, subtractStrokeWidth);
                    ta.FillTransform = new RotateTransform(-0.1 * areaSym.StructAngle);
                    ta.SpacingMode = SpacingMode.Absolute;
                    ta.HorizontalSpacing = OcdBaseFileReader.GetLength(areaSym.StructWidth) * 1.08;
                    ta.VerticalSpacing = OcdBaseFileReader.GetLength(areaSym.StructHeight) * 1.08;
                    ta.Data = areaForBackground;
                    Panel.SetZIndex(ta, this.GetColorDepth(OcdBaseFileReader.GetMainColorNum(areaSym.Elts)));
                    parent.Children.Add(ta);
                }
                if (areaSym.StructMode == 2 && areaSym.Elts.Length > 0)
                {
                    TiledArea ta = new TiledArea();
                    ta.TargetDrawing = this.CreateElementsGroup(areaSym.Elts, subtractStrokeWidth);
                    ta.FillTransform = new RotateTransform(-0.1 * areaSym.StructAngle);
                    ta.SpacingMode = SpacingMode.Absolute;
                    ta.HorizontalSpacing = OcdBaseFileReader.GetLength(areaSym.StructWidth) * 1.08;
                    ta.VerticalSpacing = OcdBaseFileReader.GetLength(areaSym.StructHeight) * 1.08;
                    ta.Data = areaForBackground;
                    // Mode 2 differs from mode 1 only in the honeycomb tile arrangement.
                    ta.TileMode = CustomTileMode.Honeycomb;
                    Panel.SetZIndex(ta, this.GetColorDepth(OcdBaseFileReader.GetMainColorNum(areaSym.Elts)));
                    parent.Children.Add(ta);
                }
            }
            else if (symbol is TRectSym)
            {
                TRectSym rectSym = (TRectSym)symbol;

                Rectangle r = new Rectangle();
                Brush b = new SolidColorBrush(GetColor(rectSym.LineColor));
                double thick = OcdBaseFileReader.GetLength(rectSym.LineWidth);
                r.Stroke = b;
                r.StrokeThickness = thick;
                r.RadiusX = OcdBaseFileReader.GetLength(rectSym.Radius);
                r.RadiusY = OcdBaseFileReader.GetLength(rectSym.Radius);

                // Four points are required: Poly[3] gives the left and top, and Poly[2] − Poly[0]
                // gives the size.
                if (element.Poly.Length < 4) return false;
                double left = OcdBaseFileReader.GetLength(element.Poly[3].XPos);
                double top = OcdBaseFileReader.GetLength(element.Poly[3].YPos);
                double width = OcdBaseFileReader.GetLength(element.Poly[2].XPos - element.Poly[0].XPos);
                double height = OcdBaseFileReader.GetLength(element.Poly[2].YPos - element.Poly[0].YPos);
                // A negative extent moves the corner by that amount and the sign is dropped, so
                // width and height end up non-negative.
                if (width < 0)
                {
                    left -= width;
                    width = -width;
                }
                if (height < 0)
                {
                    top -= height;
                    height = -height;
                }
                // The box grows by half a stroke on every side; top is raised because it is
                // negated on placement. Example: left 10, top 20, size 30 × 15, thickness 2 gives
                // Canvas Left 9, Top −21 and size 32 × 17.
                left -= thick / 2;
                top += thick / 2;
                width += thick;
                height += thick;

                r.Width = width;
                r.Height = height;

                Panel.SetZIndex(r, this.GetColorDepth(rectSym.LineColor));
                Canvas.SetLeft(r, left);
                Canvas.SetTop(r, -top);
                parent.Children.Add(r);
                rect = new Rect(left, -top, width, height);
            }
            else if (symbol is TTextSym)
            {
                TTextSym textSym = (TTextSym)symbol;

                string str = element.ExtraString;
                // Empty text succeeds without drawing, while non-empty text without points fails.
                if (str.Length == 0) return true;

                if (element.Poly.Length <= 0) return false;

                // One leading carriage return and then one leading line feed are removed, so a
                // leading CRLF does not create an empty first paragraph.
                if (str.StartsWith("\r"))
                    str = str.Substring(1);
                if (str.StartsWith("\n"))
                    str = str.Substring(1);

                StackPanel tb = new StackPanel();

                // FontSize is divided by 10 and scaled by 96/72 into device-independent pixels, so
                // FontSize 90 gives 12; LineSpace is a percentage of that, so LineSpace 120 gives
                // a line height of 14.4.
                double size = textSym.FontSize / 10d * 96 / 72;
                double lineHeight = textSym.LineSpace * size / 100;

                Brush brush = new SolidColorBrush(
                    GetColor(textSym.FontColor));
                FontFamily fontFamily = new FontFamily(textSym.FontName);
                FontStyle fontStyle = FontStyles.Normal;
                FontWeight fontWeight = FontWeights.Normal;
                // Alignment 1 centres and 2 right-aligns; only Weight 700 gives bold, every other
                // weight stays normal.
                TextAlignment ta = TextAlignment.Left;
                if (textSym.Alignment == 1) ta = TextAlignment.Center;
                else if (textSym.Alignment == 2) ta = TextAlignment.Right;
                if (textSym.Weight == 700) fontWeight = FontWeights.Bold;
                if (textSym.Italic) fontStyle = FontStyles.Italic;

                double paraSpace = 0;

                // Paragraphs are split on CRLF only, and each one becomes a row in the vertical
                // StackPanel.
                foreach (string s in str.Split(new string[] { "\r\n" }, StringSplitOptions.None))
                {
                    // Tabs are laid out only when the symbol defines tab stops; otherwise the else
                    // branch removes tab characters.
                    if (textSym.Tabs.Length > 0 && s.IndexOf("\t") >= 0)
                    {
                        string[] words = s.Split(new char[] { '\t' });
                        StackPanel sp = new StackPanel();
                        sp.Orientation = System.Windows.Controls.Orientation.Horizontal;

                        double prevWidth = 0;
                        double thisWidth = 0;
                        // Stops past the last defined one repeat the last interval, or the first
                        // stop when only one is defined.
                        double defWidth = OcdBaseFileReader.GetLength(textSym.Tabs[0]);
                        double currentWidth = 0;
                        if (textSym.Tabs.Length > 1)
                        {
                            defWidth = OcdBaseFileReader.GetLength(textSym.Tabs[textSym.Tabs.Length - 1] - textSym.Tabs[textSym.Tabs.Length - 2]);
                        }
                        // curTabIndex carries across the words of a paragraph, so each tab moves
                        // on to a later stop.
                        int curTabIndex = 0;
                        for (int k = 0; k < words.Length; k++)
                        {
                            if (k > 0)
                            {
                                // Starts from minus the previous word's width and adds stop
                                // intervals until the total is non-negative; that remainder
                                // becomes the left margin, so the word begins at the first stop
                                // past the previous word. Example: stops at 10 and 20 and a
                                // previous word 4 wide give −4 + 10 = 6, a margin of 6, and a
                                // start at 10.
                                currentWidth = -prevWidth;

                                while (true)
                                {
                                    if (curTabIndex == 0)
                                    {
                                        thisWidth = OcdBaseFileReader.GetLength(textSym.Tabs[0]);
                                    }
                                    else
                                    {
                                        if (curTabIndex < textSym.Tabs.Length)
                                        {
                                            thisWidth = OcdBaseFileReader.GetLength(textSym.Tabs[curTabIndex] - textSym.Tabs[curTabIndex - 1]);
                                        }
                                        else
                                        {
                                            thisWidth = defWidth;
                                        }
                                    }
                                    curTabIndex++;
                                    currentWidth += thisWidth;

                                    if (currentWidth >= 0)
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                currentWidth = 0;
                            }

                            TextBlock textBlock = new TextBlock();
                            textBlock.Text = words[k];
                            textBlock.Foreground = brush;
                            textBlock.FontFamily = fontFamily;
                            textBlock.FontStyle = fontStyle;
                            textBlock.LineHeight = lineHeight;
                            textBlock.FontSize = size;
                            textBlock.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                            textBlock.FontWeight = fontWeight;
                            textBlock.TextAlignment = ta;
                            textBlock.TextWrapping = TextWrapping.Wrap;
                            // The word is measured without limits so its width can place the next
                            // word.
                            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                            prevWidth = textBlock.DesiredSize.Width;

                            // Every word of the row gets the paragraph spacing as its top margin.
                            textBlock.Margin = new Thickness(currentWidth, paraSpace, 0, 0);
                            sp.Children.Add(textBlock);
                        }

                        tb.Children.Add(sp);
                    }
                    else
                    {
                        TextBlock textBlock = new TextBlock();
                        textBlock.Text = s.Replace("\t", "");
                        textBlock.Foreground = brush;
                        textBlock.FontFamily = fontFamily;
                        textBlock.FontStyle = fontStyle;
                        textBlock.LineHeight = lineHeight;
                        textBlock.FontSize = size;
                        textBlock.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                        textBlock.FontWeight = fontWeight;
                        textBlock.TextAlignment = ta;
                        textBlock.TextWrapping = TextWrapping.Wrap;
                        textBlock.Margin = new Thickness(0, paraSpace, 0, 0);
                        tb.Children.Add(textBlock);
                    }

                    // Added after each paragraph: a filled bar of LBWidth height, pushed down by
                    // LBDist less 0.2 line height, with 0.2 line height of space below it.
                    if (textSym.LBOn != 0 && textSym.LBWidth > 0)
                    {
                        Rectangle line = new Rectangle();
                        line.Height = OcdBaseFileReader.GetLength(textSym.LBWidth);
                        line.Margin = new Thickness(0, OcdBaseFileReader.GetLength(textSym.LBDist) - 0.2 * lineHeight, 0, 0.2 * lineHeight);
                        line.Fill = new SolidColorBrush(GetColor(textSym.LBColor));
                        Panel.SetZIndex(line, -1);
                        tb.Children.Add(line);
                    }

                    // The first paragraph has no top spacing; ParaSpace applies from the second
                    // paragraph on.
                    paraSpace = OcdBaseFileReader.GetLength(textSym.ParaSpace);
                }

                Size sz = new Size();
                // With four points the text is laid into that box: Poly[3] is the top-left,
                // Poly[1] − Poly[0] the width and Poly[2] − Poly[1] the height; otherwise the
                // panel is measured and anchored at Poly[0], raised by 0.8 line height.
                if (element.Poly.Length == 4)
                {
                    double left = OcdBaseFileReader.GetLength(element.Poly[3].XPos);
                    double top = OcdBaseFileReader.GetLength(element.Poly[3].YPos);
                    double width = OcdBaseFileReader.GetLength(element.Poly[1].XPos - element.Poly[0].XPos);
                    double height = OcdBaseFileReader.GetLength(element.Poly[2].YPos - element.Poly[1].YPos);
                    if (width < 0)
                    {
                        left -= width;
                        width = -width;
                    }
                    if (height < 0)
                    {
                        top -= height;
                        height = -height;
                    }
                    tb.Width = width;
                    tb.Height = height;
                    rect = new Rect(left, -top, width, height);
                }
                else
                {
                    tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    sz = tb.DesiredSize;
                    rect = new Rect(OcdBaseFileReader.GetLength(element.Poly[0].XPos), -OcdBaseFileReader.GetLength(element.Poly[0].YPos) - lineHeight * 0.8, sz.Width, sz.Height);
                }
                Panel.SetZIndex(tb, this.GetColorDepth(textSym.FontColor));

                // Alignment shifts only point-anchored text, left by half the measured width for
                // centre or the full width for right; boxed text relies on TextAlignment.
                if (textSym.Alignment == 1)
                {
                    if (element.Poly.Length != 4)
                        rect.Offset(-sz.Width / 2, 0);
                }
                else if (textSym.Alignment == 2)
                {
                    if (element.Poly.Length != 4)
                        rect.Offset(-sz.Width, 0);
                }

                Canvas.SetLeft(tb, rect.Left);
                Canvas.SetTop(tb, rect.Top);
                if (element.Ang != 0)
                {
                    // The panel rotates about (0, 0.8 × line height), its anchor point, and the
                    // bounds get the same rotation about that point in canvas coordinates; a
                    // RenderTransform leaves the layout size unchanged.
                    RotateTransform rt = new RotateTransform(-element.Ang * 0.1, 0, lineHeight * 0.8);
                    tb.RenderTransform = rt;
                    rt = new RotateTransform(-element.Ang * 0.1, rect.Left, rect.Top + lineHeight * 0.8);
                    rect.Transform(rt.Value);
                }

                parent.Children.Add(tb);
            }
            else if (symbol is TLTextSym)
            {
                TLTextSym textSym = (TLTextSym)symbol;

                Brush brush = new SolidColorBrush(
                    GetColor(textSym.FontColor));
                // Same size formula as the text symbol: FontSize divided by 10, scaled by 96/72.
                double size = textSym.FontSize / 10d * 96 / 72;

                string str = element.ExtraString;
                if (str.StartsWith("\r"))
                    str = str.Substring(1);
                if (str.StartsWith("\n"))
                    str = str.Substring(1);

                // After the leading line break is trimmed, all tab characters are dropped, since
                // line text has no tab layout.
                str = str.Replace("\t", "");

                FontFamily fontFamily = new FontFamily(textSym.FontName);
                FontWeight fontWeight = FontWeights.Normal;
                FontStyle fontStyle = FontStyles.Normal;
                if (textSym.Italic)
                {
                    fontStyle = FontStyles.Italic;
                }
                if (textSym.Weight == 700)
                {
                    fontWeight = FontWeights.Bold;
                }

                // A missing polyline fails and empty text succeeds without drawing; both checks
                // come after the font setup.
                if (element.Poly.Length <= 0) return false;

                if (str == "") return true;

                OcdPathHelper pathHelper = new OcdPathHelper(element.Poly);
                pathHelper.GetPathFigure();

                // Characters are laid along the path until the running distance passes the path
                // length.
                double limit = pathHelper.Length;
                double sumLength = 0;

                for (int i = 0; i < str.Length; i++)
                {
                    // Each character is its own TextBlock so it can be turned to the local path
                    // direction.
                    TextBlock tChar = new TextBlock();
                    tChar.FontSize = size;
                    tChar.FontFamily = fontFamily;
                    tChar.FontWeight = fontWeight;
                    tChar.FontStyle = fontStyle;
                    tChar.Text = str.Substring(i, 1);
                    tChar.Foreground = brush;
                    tChar.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    double symLength = tChar.DesiredSize.Width;

                    double angleAtDistance = 0;
                    Point pt = pathHelper.GetPointAtDistance(sumLength);

                    angleAtDistance = pathHelper.GetAngleAtDistance(sumLength);
                    // The point moves one font size along (sin a, −cos a); at angle 0 that is
                    // straight up by size, so the character box starts one font size above the
                    // path.
                    pt.Offset(size * Math.Sin(angleAtDistance), -size * Math.Cos(angleAtDistance));

                    // The rotation is about the TextBlock's top-left, the point placed on the
                    // canvas, and the bounds get the same rotation before being moved there.
                    RotateTransform rt = new RotateTransform(angleAtDistance / Math.PI * 180, 0, 0);
                    tChar.RenderTransform = rt;
                    Rect r = new Rect(new Point(), tChar.DesiredSize);

                    r.Transform(rt.Value);
                    r.Offset(pt.X, pt.Y);
                    rect = Rect.Union(rect, r);

                    Canvas.SetLeft(tChar, pt.X);
                    Canvas.SetTop(tChar, pt.Y);

                    Panel.SetZIndex(tChar, this.GetColorDepth(textSym.FontColor));
                    parent.Children.Add(tChar);

                    // The advance is the glyph width scaled by (1 + CharSpace / 100) / 1.1: width
                    // 10 advances 10 with CharSpace 10 and about 9.09 with CharSpace 0.
                    symLength *= (1 + textSym.CharSpace / 100d) / 1.1;
                    sumLength += symLength;

                    // The check comes after drawing, so the character that crosses the path end is
                    // still drawn.
                    if (sumLength > limit) break;
                }
            }
            else
                return false;

            return true;
        }


        protected override int GetColorDepth(int num)
        {
            // Z-index from the color's place in the list: the first color gives −1 and the second
            // −2, so earlier colors sit above later ones, and an unknown number gives 0, above
            // every listed color; only the first color with that number counts.
            for (int i = 0; i < colors.Count; i++)
            {
                if (colors[i].Num == num)
                    return -(i + 1);
            }
            return 0;
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Read all symbols from symbol library
        /// </summary>
        private List<TBaseSym> ReadSymbols(Stream stream)
        {
            List<TBaseSym> retval = new List<TBaseSym>();

            // Follows the chain of symbol blocks from the header offset; Seek returns the new
            // position, so seeking to a NextBlock of 0 ends the loop.
            long pos = stream.Seek(this.header.FirstSymBlk, SeekOrigin.Begin);
            while (pos > 0)
            {
                TSymbolBlock symbolBlock = new TSymbolBlock();
                symbolBlock.Load(stream);

                // Each nonzero entry is the absolute offset of one symbol record; records with an
                // unhandled type come back null and are dropped.
                for (int i = 0; i < symbolBlock.FilePos.Length; i++)
                {
                    if (symbolBlock.FilePos[i] != 0)
                    {
                        stream.Seek(symbolBlock.FilePos[i], SeekOrigin.Begin);
                        TBaseSym sym = TBaseSym.Create(stream);
                        if (sym != null)
                        {
                            retval.Add(sym);
                        }
                    }
                }

                // NextBlock was read with the block before any symbol seek, so the jumps inside
                // the loop do not lose it.
                pos = stream.Seek(symbolBlock.NextBlock, SeekOrigin.Begin);
            }
            return retval;
        }


        /// <summary>
        /// Read all map elements from index blocks
        /// </summary>
        private List<TElement> ReadObjects(Stream stream)
        {
            List<TElement> retval = new List<TElement>();

            // Same chain walk as ReadSymbols, over object index blocks.
            long pos = stream.Seek(this.header.FirstIdxBlk, SeekOrigin.Begin);
            while (pos > 0)
            {
                TIndexBlock indexBlock = new TIndexBlock();
                indexBlock.Load(stream);

                for (int i = 0; i < indexBlock.IndexArr.Length; i++)
                {
                    // Only entries with a position, a length, a symbol number and Status 1 are
                    // loaded; every other entry is passed over.
                    if (indexBlock.IndexArr[i].Len != 0 &&
                        indexBlock.IndexArr[i].Pos != 0 &&
                        indexBlock.IndexArr[i].Sym != 0 &&
                        indexBlock.IndexArr[i].Status == 1)
                    {
                        stream.Seek(indexBlock.IndexArr[i].Pos, SeekOrigin.Begin);
                        TElement element = new TElement();
                        // Elements keep index order, which is the order CreateMap draws them in.
                        element.Load(stream);
                        retval.Add(element);
                    }
                }

                pos = stream.Seek(indexBlock.NextBlock, SeekOrigin.Begin);
            }
            return retval;
        }


        /// <summary>
        /// Read all map strings from string index blocks
        /// </summary>
        private List<CustomParameterString> ReadStrings(Stream stream)
        {
            List<CustomParameterString> retval = new List<CustomParameterString>();

            // Same chain walk over string index blocks, ending when the link value is 0.
            long pos = stream.Seek(this.header.FirstStIndexBlk, SeekOrigin.Begin);
            while (pos > 0)
            {
                TStringIndexBlock indexBlock = new TStringIndexBlock();
                indexBlock.Load(stream);

                for (int i = 0; i < indexBlock.Table.Length; i++)
                {
                    // Entries with no position or no length are skipped, so every loaded string
                    // has its Type and parameter list set.
                    if (indexBlock.Table[i].Pos != 0 &&
                        indexBlock.Table[i].Len != 0)
                    {
                        CustomParameterString str = new CustomParameterString();
                        str.Load(stream, indexBlock.Table[i]);
                        retval.Add(str);
                    }
                }

                // The link to the next block is taken from the block's first int, read before any
                // string seek.
                pos = stream.Seek(indexBlock.FilePos, SeekOrigin.Begin);
            }
            return retval;
        }


        /// <summary>
        /// Builds one color per type-9 string in file order; GetColorDepth turns this order into
        /// stacking.
        /// </summary>
        private List<CustomColor> LoadColors(List<CustomParameterString> strings)
        {
            List<CustomColor> retval = new List<CustomColor>();

            for (int i = 0; i < strings.Count; i++)
            {
                if (strings[i].Type == 9)
                {
                    CustomColor color = new CustomColor();
                    color.Load(strings[i]);
                    retval.Add(color);
                }
            }

            return retval;
        }


        protected override Color GetColor(short num)
        {
            // The first color with the number wins; an unknown number gives Transparent, so shapes
            // using it are invisible but still add bounds.
            for (int i = 0; i < this.colors.Count; i++)
            {
                if (colors[i].Num == num)
                    return colors[i].Color;
            }
            return Colors.Transparent;
        }


        private TBaseSym GetSymbolByNum(int symbolNum)
        {
            // The first symbol with the number wins; null makes CreateObject return false for that
            // element.
            for (int i = 0; i < symbols.Count; i++)
            {
                if (symbols[i].Sym == symbolNum)
                    return symbols[i];
            }
            return null;
        }

        #endregion

    }
}
