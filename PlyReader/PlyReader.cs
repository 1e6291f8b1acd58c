/*
 * Loads a PLY mesh from a binary stream into a g3 DMesh3 and hands it to a mesh builder. Read
 * checks the three magic bytes and collects the header text up to end_header. parseHeader turns
 * that text into a PlyFile holding the format and an ordered list of elements, each with its item
 * count and typed properties. The matching PlyFile read method creates the mesh, with normal and
 * colour support chosen from the declared vertex properties, and then walks the elements in header
 * order. Every value is read through a PropertyType object that knows its binary size and text
 * form, which keeps the stream aligned from item to item.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.IO;
using g3;


    /*
  
     https://en.wikipedia.org/wiki/PLY_(file_format)

     */


    public class PlyReader : IMeshReader
    {
        /// <summary>
        /// Works in one pass over the stream. It compares three bytes to 'p', 'l', 'y' and stops at
        /// the first mismatch. It then gathers the header text after them up to end_header and
        /// consumes the rest of that line, so the stream sits on the first data byte. Only a bad
        /// magic comes back as an error result. An unknown format or property type throws
        /// NotSupportedException out of this method instead.
        /// </summary>
        public IOReadResult Read(BinaryReader reader, ReadOptions options, IMeshBuilder builder)
        {
         
            // check file is valid
            if (reader.ReadByte() != 'p' || reader.ReadByte() != 'l' || reader.ReadByte() != 'y') return new IOReadResult(IOCode.FormatNotSupportedError, "Input is not valid ply file");

            // extract string header until file stream after end_header
            var header = readBinaryStreamStringUntilPattern(reader, "end_header");
            // the line end after it, "\n" or "\r\n"
            readBinaryStreamStringUntilPattern(reader, "\n");

            // parseHeader extracts the file type and all stream properties
            PlyFile plyFile = parseHeader(header);


            // after parsing header -> parse rest layout of file and collect data
            if (plyFile.fileType == PlyFileType.BINARY_LE || plyFile.fileType == PlyFileType.BINARY_BE)
            {
                // binary mode
                var binReader = new EndianAwareBinaryReader(reader.BaseStream, plyFile.fileType == PlyFileType.BINARY_BE);
                // The new reader wraps the same base stream, so it continues from where the header
                // scan left it. Big-endian decoding is requested only for binary_big_endian.
                plyFile.readModelDataBinary(binReader);
            }
            else if (plyFile.fileType == PlyFileType.ASCII)
            {
                // ascii mode
                var sr = new StreamReader(reader.BaseStream);
                // A StreamReader over the same stream supplies the whitespace-separated words that
                // every text property read consumes.
                plyFile.readModelDataText(sr);
            }

            // parseFileType only ever sets one of the three handled values, and the enum default
            // is also one of them. So one branch above has always created builtDmesh by this
            // point.
            builder.AppendNewMesh(plyFile.builtDmesh);
            return new IOReadResult(IOCode.Ok, "");
        }

        /**
         * Analyses ply file's layout and the properties of each section, from the fields declared in the File header, to help with the following main read call operation.
         */
        private PlyFile parseHeader(string header)
        {
             PlyFile plyFile = new PlyFile();
            var strR = new StringReader(header);
            string headerLine = "";

            // The header string begins right after the magic bytes, so the first line read is the
            // empty rest of the 'ply' line and matches no prefix. The final end_header line is
            // ignored in the same way.
            while ((headerLine = strR.ReadLine()) != null)
            {
                if (headerLine.StartsWith("comment"))
                {
                    continue;
                }
                else if (headerLine.StartsWith("format"))
                {
                    plyFile.parseFileType(headerLine);
                }
                else if (headerLine.StartsWith("element"))
                {
                    // parseElement also consumes the property lines that directly follow the
                    // element line, so those lines never reach the property branch below. The
                    // order of elements here sets the order in which their data is read.
                    plyFile.parseElement(headerLine, strR);
                }
                else if (headerLine.StartsWith("property"))
                {
                    // Only property lines that do not directly follow an element line arrive here,
                    // and they are skipped.
                    continue;
                }
            }

            strR.Dispose();
            strR.Close();

            return plyFile;
        }

        public IOReadResult Read(TextReader reader, ReadOptions options, IMeshBuilder builder)
        {
            throw new NotSupportedException("PlyReader Reader does not support text read mode");
        }

        /// <summary>
        /// Reads one character at a time, decoded with the reader's encoding, until the accumulated
        /// text ends with the pattern, and returns all of it including the pattern. With "\n" it
        /// stops after the first newline, so a "\r" before it is consumed too. If the pattern never
        /// appears, ReadChar throws EndOfStreamException at the end of the stream.
        /// </summary>
        public string readBinaryStreamStringUntilPattern(BinaryReader reader, string lookingForPattern)
        {
            string fileData = "";

            do
            {
                char on = reader.ReadChar();
                fileData += on.ToString();
            } while (!fileData.EndsWith(lookingForPattern));

            return fileData;
        }

        /// <summary>
        /// Holds the parsed header and the mesh built from the data section. Elements are kept in
        /// header order, which is the order their items appear in the body.
        /// </summary>
        private class PlyFile
        {
            public PlyFileType fileType;
            public DMesh3 builtDmesh;
            public List<PlyElement> elements = new List<PlyElement>();

            /// <summary>
            /// Expects 'format &lt;type&gt; &lt;version&gt;' with single spaces. For example,
            /// 'format binary_little_endian 1.0' gives vals[1] = "binary_little_endian" and
            /// BINARY_LE. Any other encoding name throws NotSupportedException.
            /// </summary>
            public void parseFileType(string headerLine)
            {
                string[] vals = headerLine.Split(' ');
                string formatType = vals[1];
                switch (formatType)
                {
                    case "ascii":
                        fileType = PlyFileType.ASCII;
                        break;
                    case "binary_little_endian":
                        fileType = PlyFileType.BINARY_LE;
                        break;
                    case "binary_big_endian":
                        fileType = PlyFileType.BINARY_BE;
                        break;
                    default:
                        throw new NotSupportedException("Ply file uses unsupported encoding");
                }
            }

            public void parseElement(string headerLine, StringReader reader)
            {
                PlyElement plyElement = new PlyElement();
                plyElement.parseElement(headerLine, reader);
                elements.Add(plyElement);
            }

            /// <summary>
            /// Must run after parseHeader, because the mesh is created from the parsed property
            /// lists. Each element's items are then consumed completely before the next element
            /// starts. Face indices are passed to the mesh unchanged, so they refer to vertices
            /// appended by an earlier vertex element.
            /// </summary>
            public void readModelDataBinary(BinaryReader reader)
            {
                createDMeshByCapabilities();

                foreach (PlyElement plyElement in elements)
                {
                    plyElement.readModelDataBinary(reader, builtDmesh);
                }
            }

            /// <summary>
            /// Follows the same sequence as the binary path, but every value is parsed from
            /// whitespace-separated text.
            /// </summary>
            public void readModelDataText(StreamReader reader)
            {
                createDMeshByCapabilities();

                foreach (PlyElement plyElement in elements)
                {
                    plyElement.readModelDataText(reader, builtDmesh);
                }
            }

            /// <summary>
            /// Scans only vertex elements. Any nx, ny or nz property turns on per-vertex normals,
            /// and any red, green, blue or alpha property turns on colours. For example, a header
            /// declaring x y z red green blue gives DMesh3(false, true, false, false).
            /// </summary>
            private void createDMeshByCapabilities()
            {
                // has vertex color?
                bool hasVertexColor = false;
                bool hasNormals = false;

                foreach (PlyElement plyElement in elements)
                {
                    if (plyElement.elementType == PlyElementType.VERTEX) {
                        foreach (PlyProperty plyProp in plyElement.properties)
                        {
                            // check vertex properties
                            PlyVertexProperty plyVertexProperty = plyProp as PlyVertexProperty;
                            // The cast here cannot give null, because parseElement fills vertex
                            // elements only with PlyVertexProperty objects.
                            if (plyVertexProperty.name == PlyVertexPropertyName.NX || plyVertexProperty.name == PlyVertexPropertyName.NY || plyVertexProperty.name == PlyVertexPropertyName.NZ)
                            {
                                hasNormals = true;
                            }

                            if (plyVertexProperty.name == PlyVertexPropertyName.RED || plyVertexProperty.name == PlyVertexPropertyName.GREEN || plyVertexProperty.name == PlyVertexPropertyName.BLUE || plyVertexProperty.name == PlyVertexPropertyName.ALPHA)
                            {
                                hasVertexColor = true;
                            }
                        }
                    }
                }

                // The two trailing constructor flags are always passed as false.
                builtDmesh = new DMesh3(hasNormals, hasVertexColor, false, false);
            }
        }

        /// <summary>
        /// One header element: its declared item count, its kind, and the properties that make up
        /// each item's record, in declared order.
        /// </summary>
        private class PlyElement
        {
            /// <summary>
            /// The number of items from the element line. Each read loop runs exactly this many
            /// times.
            /// </summary>
            private int count;
            public PlyElementType elementType;
            public List<PlyProperty> properties = new List<PlyProperty>();

            /// <summary>
            /// Parses 'element &lt;name&gt; &lt;count&gt;', with tokens split on single spaces. For
            /// example, 'element face 12' gives FACE with count 12. It then consumes every
            /// following line that begins with 'p' as one of the element's properties. Vertex and
            /// face elements keep those properties, while edge and unknown elements drop them and
            /// leave the list empty.
            /// </summary>
            public void parseElement(string headerLine, StringReader reader)
            {
                var vals = headerLine.Split(' ');
                count = Convert.ToInt32(vals[2]);
                string typeName = vals[1];

                switch (typeName)
                {
                    case "vertex":
                        elementType = PlyElementType.VERTEX;
                        // Peek looks at the first character of the next line without consuming it.
                        // It returns -1 at the end of the header, which ends the loop.
                        while (reader.Peek() == 'p')
                        {
                            PlyProperty prop = new PlyVertexProperty();
                            prop.parseProperty(reader.ReadLine());
                            properties.Add(prop);
                        }
                        break;
                    case "face":
                        elementType = PlyElementType.FACE;
                        while (reader.Peek() == 'p')
                        {
                            PlyProperty prop = new PlyFaceProperty();
                            prop.parseProperty(reader.ReadLine());
                            properties.Add(prop);
                        }
                        break;
                    case "edge":
                        elementType = PlyElementType.EDGE;
                        while (reader.Peek() == 'p') reader.ReadLine();
                        break;
                    default:
                        elementType = PlyElementType.UNKNOWN;
                        while (reader.Peek() == 'p') reader.ReadLine();
                        break;
                }
            }

            /// <summary>
            /// Reads exactly count items from the current stream position. Each vertex item becomes
            /// one appended vertex, and each face item becomes zero or more triangles.
            /// </summary>
            public void readModelDataBinary(BinaryReader reader, DMesh3 dMesh)
            {
                for (int cntItem = 0; cntItem < count; cntItem++)
                {
                    if (elementType == PlyElementType.VERTEX)
                    {
                        VertexElementTempData vertexElementTempData = getVertexElementDataBinary(reader);
                        // Normal and colour vectors are always passed. The two flags set below
                        // tell the mesh whether to use them.
                        NewVertexInfo newVertexInfo = new NewVertexInfo(new Vector3d(vertexElementTempData.x, vertexElementTempData.y, vertexElementTempData.z),
                            new Vector3f(vertexElementTempData.nx, vertexElementTempData.ny, vertexElementTempData.nz),
                            new Vector3f(vertexElementTempData.red, vertexElementTempData.green, vertexElementTempData.blue)
                        );

                        // A normal counts as present when any component is non-zero, so a declared
                        // normal of (0,0,0) is treated as absent.
                        newVertexInfo.bHaveN = (vertexElementTempData.nx != 0 || vertexElementTempData.ny != 0 || vertexElementTempData.nz != 0);
                        // Colour channels default to 1.0, so a vertex counts as coloured only when
                        // some channel differs from white. For example, a file colour of
                        // (255,255,255) becomes (1,1,1) and leaves bHaveC false. Alpha is not part
                        // of this test.
                        newVertexInfo.bHaveC = (vertexElementTempData.red != 1 || vertexElementTempData.green != 1 || vertexElementTempData.blue != 1);

                        dMesh.AppendVertex(newVertexInfo);
                    }
                    else if (elementType == PlyElementType.FACE)
                    {
                        // split triangle into triangle fan when have more than tree vertex in path
                        FaceElementTempData faceElementTempData = getFaceElementTempDataBinary(reader);
                        // Fan split: indices [a,b,c,d] give the triangles (a,b,c) and (a,c,d). A
                        // list with fewer than three indices adds nothing.
                        if (faceElementTempData.vertexFanList.Count > 2)
                        {
                            for (int i = 2; i < faceElementTempData.vertexFanList.Count; i++)
                            {
                                // Each triangle uses the first index plus the pair at i-1 and i,
                                // which keeps the face's winding order.
                                dMesh.AppendTriangle(faceElementTempData.vertexFanList[0], faceElementTempData.vertexFanList[i - 1], faceElementTempData.vertexFanList[i]);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Mirrors readModelDataBinary, but reads each value as a text word. Items need not sit
            /// one per line, because words are read across line breaks.
            /// </summary>
            public void readModelDataText(StreamReader reader, DMesh3 dMesh)
            {
                for (int cntItem = 0; cntItem < count; cntItem++)
                {
                    if (elementType == PlyElementType.VERTEX)
                    {
                        VertexElementTempData vertexElementTempData = getVertexElementDataText(reader);
                        NewVertexInfo newVertexInfo = new NewVertexInfo(new Vector3d(vertexElementTempData.x, vertexElementTempData.y, vertexElementTempData.z),
                            new Vector3f(vertexElementTempData.nx, vertexElementTempData.ny, vertexElementTempData.nz),
                            new Vector3f(vertexElementTempData.red, vertexElementTempData.green, vertexElementTempData.blue)
                        );

                        newVertexInfo.bHaveN = (vertexElementTempData.nx != 0 || vertexElementTempData.ny != 0 || vertexElementTempData.nz != 0);
                        newVertexInfo.bHaveC = (vertexElementTempData.red != 1 || vertexElementTempData.green != 1 || vertexElementTempData.blue != 1);

                        dMesh.AppendVertex(newVertexInfo);
                    }
                    else if (elementType == PlyElementType.FACE)
                    {
                        // split triangle into triangle fan when have more than tree vertex in path
                        FaceElementTempData faceElementTempData = getFaceElementTempDataText(reader);
                        // Same fan split as the binary path: n indices yield n - 2 triangles, so 5
                        // indices give 3.
                        if (faceElementTempData.vertexFanList.Count > 2)
                        {
                            for (int i = 2; i < faceElementTempData.vertexFanList.Count; i++)
                            {
                                dMesh.AppendTriangle(faceElementTempData.vertexFanList[0], faceElementTempData.vertexFanList[i - 1], faceElementTempData.vertexFanList[i]);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Reads every declared property in order, including s, t and unknown names whose
            /// values are dropped, so the stream stays aligned for the next item. Positions and
            /// normals go through Convert.ToSingle. Colours go through getColorAsFloat, so integer
            /// channels are scaled into 0..1.
            /// </summary>
            private VertexElementTempData getVertexElementDataBinary(BinaryReader reader)
            {
                VertexElementTempData data = new VertexElementTempData();
                foreach (var _prop in properties)
                {
                    PlyVertexProperty prop = _prop as PlyVertexProperty;
                    var val = prop.propertyType.ReadBinary(reader);
                    switch (prop.name)
                    {
                        case PlyVertexPropertyName.X:
                            data.x = Convert.ToSingle(val);
                            break;
                        case PlyVertexPropertyName.Y:
                            data.y = Convert.ToSingle(val);
                            break;
                        case PlyVertexPropertyName.Z:
                            data.z = Convert.ToSingle(val);
                            break;
                        case PlyVertexPropertyName.NX:
                            data.nx = Convert.ToSingle(val);
                            break;
                        case PlyVertexPropertyName.NY:
                            data.ny = Convert.ToSingle(val);
                            break;
                        case PlyVertexPropertyName.NZ:
                            data.nz = Convert.ToSingle(val);
                            break;
                        case PlyVertexPropertyName.RED:
                            data.red = getColorAsFloat(val);
                            break;
                        case PlyVertexPropertyName.GREEN:
                            data.green = getColorAsFloat(val);
                            break;
                        case PlyVertexPropertyName.BLUE:
                            data.blue = getColorAsFloat(val);
                            break;
                        case PlyVertexPropertyName.ALPHA:
                            data.alpha = getColorAsFloat(val);
                            break;
                    }
                }

                return data;
            }

            /// <summary>
            /// Uses the same name-to-field mapping as the binary version, with values taken from
            /// text words instead.
            /// </summary>
            private VertexElementTempData getVertexElementDataText(StreamReader reader)
            {
                VertexElementTempData data = new VertexElementTempData();

                foreach (var _prop in properties)
                {
                    PlyVertexProperty prop = _prop as PlyVertexProperty;
                    var val = prop.propertyType.ReadText(reader);
                    switch (prop.name)
                    {
                        case PlyVertexPropertyName.X:
                            data.x = Convert.ToSingle(val);
                            break;
                        case PlyVertexPropertyName.Y:
                            data.y = Convert.ToSingle(val);
                            break;
                        case PlyVertexPropertyName.Z:
                            data.z = Convert.ToSingle(val);
                            break;
                        case PlyVertexPropertyName.NX:
                            data.nx = Convert.ToSingle(val);
                            break;
                        case PlyVertexPropertyName.NY:
                            data.ny = Convert.ToSingle(val);
                            break;
                        case PlyVertexPropertyName.NZ:
                            data.nz = Convert.ToSingle(val);
                            break;
                        case PlyVertexPropertyName.RED:
                            data.red = getColorAsFloat(val);
                            break;
                        case PlyVertexPropertyName.GREEN:
                            data.green = getColorAsFloat(val);
                            break;
                        case PlyVertexPropertyName.BLUE:
                            data.blue = getColorAsFloat(val);
                            break;
                        case PlyVertexPropertyName.ALPHA:
                            data.alpha = getColorAsFloat(val);
                            break;
                    }
                }

                return data;
            }

            /// <summary>
            /// Reads all face properties in order and keeps only the vertex index list. A face
            /// without such a list yields an empty list, which produces no triangles.
            /// </summary>
            private FaceElementTempData getFaceElementTempDataBinary(BinaryReader reader)
            {
                FaceElementTempData data = new FaceElementTempData();

                foreach (var _prop in properties)
                {
                    PlyFaceProperty prop = _prop as PlyFaceProperty;
                    var val = prop.propertyType.ReadBinary(reader);
                    switch (prop.name)
                    {
                        case PlyFacePropertyName.VERTEX_INDICES:
                            data.vertexFanList = getAsListOfInt(val);
                            break;
                    }
                }

                return data;
            }

            private FaceElementTempData getFaceElementTempDataText(StreamReader reader)
            {
                FaceElementTempData data = new FaceElementTempData();

                foreach (var _prop in properties)
                {
                    PlyFaceProperty prop = _prop as PlyFaceProperty;
                    var val = prop.propertyType.ReadText(reader);
                    switch (prop.name)
                    {
                        case PlyFacePropertyName.VERTEX_INDICES:
                            data.vertexFanList = getAsListOfInt(val);
                            break;
                    }
                }

                return data;
            }

            /// <summary>
            /// Integer channels are treated as 0..255 and scaled, so 128 gives about 0.502. Float
            /// and double values pass through unscaled, and any other type yields 0.
            /// </summary>
            private float getColorAsFloat(object color)
            {
                if (color is int) return ((int) color) / 255f;
                else if (color is float)
                {
                    return (float) color;
                }
                else if (color is double)
                {
                    return Convert.ToSingle((double) color);
                }

                return 0;
            }

            /// <summary>
            /// Turns the boxed list from PropertyListType into ints through Convert.ToInt32. Input
            /// that is not a list, or an empty list, gives an empty result.
            /// </summary>
            private List<int> getAsListOfInt(object input)
            {
                List<int> intList = new List<int>();
                if (input is IList && (input as List<object>).Count > 0)
                {
                    foreach (var x in (input as List<object>))
                    {
                        intList.Add(Convert.ToInt32(x));
                    }
                }

                return intList;
            }
        }

        /// <summary>
        /// Base class for one 'property' header line. It parses the type token at index 1 into the
        /// PropertyType that reads the values, and the subclasses map the final token to a name.
        /// </summary>
        private class PlyProperty
        {
            public PropertyType propertyType;

            /// <summary>
            /// For 'property list uchar int vertex_indices', vals[1] is "list", so the inner count
            /// and value types are parsed as well.
            /// </summary>
            public virtual void parseProperty(string headerLine)
            {
                var vals = headerLine.Split(' ');
                string typeString = vals[1];
                // An unknown type token throws NotSupportedException, which aborts the whole
                // header parse.
                propertyType = PropertyType.getTypeByName(typeString);

                if (propertyType is PropertyType.PropertyListType)
                {
                    (propertyType as PropertyType.PropertyListType).parseInnerTypes(headerLine);
                }
            }
        }

        private class PlyVertexProperty : PlyProperty
        {
            public PlyVertexPropertyName name;

            /// <summary>
            /// The name is taken from the last token, so this works for both scalar and list lines.
            /// Names outside the table map to UNKNOWN, but their values are still read.
            /// </summary>
            public override void parseProperty(string headerLine)
            {
                base.parseProperty(headerLine);
                var vals = headerLine.Split(' ');
                string name = vals[vals.Length - 1];
                switch (name)
                {
                    case "x":
                        this.name = PlyVertexPropertyName.X;
                        break;
                    case "y":
                        this.name = PlyVertexPropertyName.Y;
                        break;
                    case "z":
                        this.name = PlyVertexPropertyName.Z;
                        break;
                    case "red":
                        this.name = PlyVertexPropertyName.RED;
                        break;
                    case "green":
                        this.name = PlyVertexPropertyName.GREEN;
                        break;
                    case "blue":
                        this.name = PlyVertexPropertyName.BLUE;
                        break;
                    case "alpha":
                        this.name = PlyVertexPropertyName.ALPHA;
                        break;
                    case "nx":
                        this.name = PlyVertexPropertyName.NX;
                        break;
                    case "ny":
                        this.name = PlyVertexPropertyName.NY;
                        break;
                    case "nz":
                        this.name = PlyVertexPropertyName.NZ;
                        break;
                    case "s":
                        this.name = PlyVertexPropertyName.S;
                        break;
                    case "t":
                        this.name = PlyVertexPropertyName.T;
                        break;
                    default:
                        this.name = PlyVertexPropertyName.UNKNOWN;
                        break;
                }
            }
        }

        private class PlyFaceProperty : PlyProperty
        {
            public PlyFacePropertyName name;

            /// <summary>
            /// Accepts either vertex_indices or vertex_index as the face's index list. Any other
            /// face property is still read but then ignored.
            /// </summary>
            public override void parseProperty(string headerLine)
            {
                base.parseProperty(headerLine);
                var vals = headerLine.Split(' ');
                string name = vals[vals.Length - 1];

                if (name == "vertex_indices" || name == "vertex_index")
                {
                    this.name = PlyFacePropertyName.VERTEX_INDICES;
                }
                else
                {
                    this.name = PlyFacePropertyName.UNKNOWN;
                }
            }
        }


        /// <summary>
        /// Maps a PLY type name to a reader that knows both the binary size and the text form of
        /// one value. Every integer type returns a boxed int, which the list count cast and
        /// getColorAsFloat rely on. float returns a boxed float and double a boxed double.
        /// </summary>
        private abstract class PropertyType
        {
            /// <summary>
            /// Both the sized names (int8, float32, …) and the plain names (char, float, …) are
            /// accepted. Anything else throws NotSupportedException.
            /// </summary>
            public static PropertyType getTypeByName(string propertyTypeString)
            {
                switch (propertyTypeString)
                {
                    case "float32":
                    case "float":
                        return new Property4BFloatType();
                    case "float64":
                    case "double":
                        return new Property8BDoubleType();
                    case "int8":
                    case "char":
                        return new Property1BSignedType();
                    case "uint8":
                    case "uchar":
                        return new Property1BUnsignedType();
                    case "int16":
                    case "short":
                        return new Property2ByteSignedType();
                    case "uint16":
                    case "ushort":
                        return new Property2ByteUnsignedType();
                    case "int32":
                    case "int":
                        return new Property4ByteSignedType();
                    case "uint32":
                    case "uint":
                        return new Property4ByteUnsignedType();
                    case "list":
                        return new PropertyListType();
                    default:
                        throw new NotSupportedException("Unsupported property type \"" + propertyTypeString + "\"");
                }
            }

            public abstract object ReadBinary(BinaryReader reader);
            public abstract object ReadText(StreamReader reader);

            internal class Property1BSignedType : PropertyType
            {
                /// <summary>
                /// ReadSByte keeps the sign, so the byte 0xFF gives -1.
                /// </summary>
                public override object ReadBinary(BinaryReader reader) { return Convert.ToInt32(reader.ReadSByte()); }
                public override object ReadText(StreamReader reader) { return Convert.ToInt32(reader.readWord()); }
            }

            internal class Property1BUnsignedType : PropertyType
            {
                /// <summary>
                /// ReadByte gives 0..255, so a colour byte of 255 later becomes 1.0 in
                /// getColorAsFloat.
                /// </summary>
                public override object ReadBinary(BinaryReader reader) { return Convert.ToInt32(reader.ReadByte()); }
                public override object ReadText(StreamReader reader) { return Convert.ToInt32(reader.readWord()); }
            }

            internal class Property4BFloatType : PropertyType
            {
                /// <summary>
                /// In binary mode the reader passed in is the EndianAwareBinaryReader, so this
                /// virtual call applies the file's byte order. The same holds for the other
                /// multi-byte reads below.
                /// </summary>
                public override object ReadBinary(BinaryReader reader) { return reader.ReadSingle(); }

                public override object ReadText(StreamReader reader)
                {
                    string val = reader.readWord();
                    UnityEngine.Debug.Log("converting to float: " + val);
                    // Parsing with the invariant culture reads '0.5' as one half, whatever the
                    // machine's locale.
                    return Convert.ToSingle(val, NumberFormatInfo.InvariantInfo);
                }
            }

            internal class Property8BDoubleType : PropertyType
            {
                public override object ReadBinary(BinaryReader reader) { return reader.ReadDouble(); }
                public override object ReadText(StreamReader reader) { return Convert.ToDouble(reader.readWord(), NumberFormatInfo.InvariantInfo); }
            }

            internal class Property2ByteSignedType : PropertyType
            {
                public override object ReadBinary(BinaryReader reader) { return Convert.ToInt32(reader.ReadInt16()); }
                public override object ReadText(StreamReader reader) { return Convert.ToInt32(reader.readWord()); }
            }

            internal class Property2ByteUnsignedType : PropertyType
            {
                public override object ReadBinary(BinaryReader reader) { return Convert.ToInt32(reader.ReadUInt16()); }
                public override object ReadText(StreamReader reader) { return Convert.ToInt32(reader.readWord()); }
            }

            internal class Property4ByteUnsignedType : PropertyType
            {
                /// <summary>
                /// Values above Int32.MaxValue make Convert.ToInt32 throw OverflowException.
                /// </summary>
                public override object ReadBinary(BinaryReader reader) { return Convert.ToInt32(reader.ReadUInt32()); }
                /// <summary>
                /// The text is parsed as a uint first, so negative text throws. The result is then
                /// narrowed to int with the same overflow limit.
                /// </summary>
                public override object ReadText(StreamReader reader) { return Convert.ToInt32(Convert.ToUInt32(reader.readWord())); }
            }

            internal class Property4ByteSignedType : PropertyType
            {
                public override object ReadBinary(BinaryReader reader) { return reader.ReadInt32(); }
                public override object ReadText(StreamReader reader) { return Convert.ToInt32(reader.readWord()); }
            }

            /// <summary>
            /// Holds the count type and the value type from a list declaration. Each read returns a
            /// List&lt;object&gt; of boxed values.
            /// </summary>
            internal class PropertyListType : PropertyType
            {
                private PropertyType listCountType;
                private PropertyType listValuesType;

                public override object ReadBinary(BinaryReader reader)
                {
                    // The count must come back as a boxed int, which every integer type gives. For
                    // 'list uchar int', the byte 3 followed by three 4-byte ints yields a list of
                    // three boxed ints.
                    int listCount = (listCountType.ReadBinary(reader) as int?).Value;
                    List<object> list = new List<object>();
                    for (int cntItem = 0; cntItem < listCount; cntItem++)
                    {
                        list.Add(listValuesType.ReadBinary(reader));
                    }

                    return list;
                }

                public override object ReadText(StreamReader reader)
                {
                    // Works like the binary read, with the count and the values taken as
                    // successive text words. For example, '3 0 1 2' gives [0, 1, 2].
                    int listCount = (listCountType.ReadText(reader) as int?).Value;
                    List<object> list = new List<object>();
                    for (int cntItem = 0; cntItem < listCount; cntItem++)
                    {
                        list.Add(listValuesType.ReadText(reader));
                    }

                    return list;
                }

                /// <summary>
                /// Token 2 is the count type and token 3 the value type. For example, 'property
                /// list uchar int vertex_indices' gives uchar and int.
                /// </summary>
                public void parseInnerTypes(string headerLine)
                {
                    var vals = headerLine.Split(' ');
                    listCountType = PropertyType.getTypeByName(vals[2]);
                    listValuesType = PropertyType.getTypeByName(vals[3]);
                }
            }
        }

        /// <summary>
        /// Kinds of header element. Only VERTEX and FACE items produce mesh data in the read loops.
        /// </summary>
        private enum PlyElementType
        {
            VERTEX,
            FACE,
            EDGE,
            UNKNOWN
        }

        private enum PlyFacePropertyName
        {
            VERTEX_INDICES,
            UNKNOWN
        }

        /// <summary>
        /// ASCII is the first member, so it is also the value fileType keeps when no format line
        /// sets it.
        /// </summary>
        private enum PlyFileType
        {
            ASCII,
            BINARY_BE,
            BINARY_LE
        }

        /// <summary>
        /// Names mapped from vertex property lines. UNKNOWN covers any other name, so its value is
        /// still read and then dropped.
        /// </summary>
        private enum PlyVertexPropertyName
        {
            X,
            Y,
            Z,
            NX,
            NY,
            NZ,
            S,
            T,
            RED,
            GREEN,
            BLUE,
            ALPHA,
            UNKNOWN
        }

    }
