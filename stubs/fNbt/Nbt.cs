// Stand-in for the fNbt library, written for this project (NuGet does not serve fNbt here).
// Reads and writes uncompressed, big-endian NBT files. Tags the program does not build itself
// are kept as raw payload bytes so that they are written back unchanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace fNbt
{
    /// <summary>
    /// Only None exists in this stub; real fNbt also has AutoDetect, GZip and ZLib.
    /// </summary>
    public enum NbtCompression
    {
        None
    }

    public class NbtFile
    {
        public NbtCompound RootTag { get; private set; } = new NbtCompound("");

        /// <summary>
        /// Reads only uncompressed data. Real fNbt's LoadFromFile detects GZip or ZLib compression
        /// and unpacks it itself.
        /// </summary>
        public void LoadFromFile(string path)
        {
            using (var r = new NbtReader(File.OpenRead(path)))
            {
                if (r.ReadByte() != NbtTag.CompoundType)
                {
                    throw new InvalidDataException("NBT root tag must be a compound.");
                }
                var root = new NbtCompound(r.ReadString());
                root.ReadPayload(r);
                RootTag = root;
            }
        }

        /// <summary>
        /// The compression argument is ignored and the file is always written uncompressed. Real
        /// fNbt compresses as asked.
        /// </summary>
        public void SaveToFile(string path, NbtCompression compression)
        {
            using (var w = new NbtWriter(File.Create(path)))
            {
                w.Write(NbtTag.CompoundType);
                w.WriteString(RootTag.Name ?? "");
                RootTag.WritePayload(w);
            }
        }
    }

    public abstract class NbtTag
    {
        internal const byte EndType = 0, ListType = 9, CompoundType = 10;

        public string Name { get; internal set; }

        public virtual string StringValue
        {
            get { throw new InvalidCastException("This tag has no string value."); }
        }

        internal abstract byte TagType { get; }
        internal abstract void ReadPayload(NbtReader r);
        internal abstract void WritePayload(NbtWriter w);

        internal static NbtTag Create(byte type, string name)
        {
            switch (type)
            {
                case ListType: return new NbtList(name);
                case CompoundType: return new NbtCompound(name);
                case 8: return new NbtString(name, null);
                default:
                    if (type < 1 || type > 12)
                    {
                        throw new InvalidDataException("Unknown NBT tag type " + type + ".");
                    }
                    return new NbtRaw(type, name);
            }
        }
    }

    public class NbtCompound : NbtTag
    {
        private readonly List<NbtTag> tags = new List<NbtTag>();

        public NbtCompound()
        {
        }

        public NbtCompound(string name)
        {
            Name = name;
        }

        internal override byte TagType => CompoundType;

        public NbtTag this[string tagName]
        {
            get { return tags.Find(t => t.Name == tagName); }
            set
            {
                value.Name = tagName;
                int i = tags.FindIndex(t => t.Name == tagName);
                if (i >= 0)
                {
                    tags[i] = value;
                }
                else
                {
                    tags.Add(value);
                }
            }
        }

        public void Add(NbtTag tag)
        {
            if (string.IsNullOrEmpty(tag.Name) || this[tag.Name] != null)
            {
                throw new ArgumentException("A compound needs tags with unique, non-empty names.");
            }
            tags.Add(tag);
        }

        internal override void ReadPayload(NbtReader r)
        {
            byte type;
            while ((type = r.ReadByte()) != EndType)
            {
                NbtTag tag = Create(type, r.ReadString());
                tag.ReadPayload(r);
                tags.Add(tag);
            }
        }

        internal override void WritePayload(NbtWriter w)
        {
            foreach (NbtTag tag in tags)
            {
                w.Write(tag.TagType);
                w.WriteString(tag.Name);
                tag.WritePayload(w);
            }
            w.Write(EndType);
        }
    }

    public class NbtList : NbtTag, IEnumerable<NbtTag>
    {
        private readonly List<NbtTag> items = new List<NbtTag>();
        private byte elementType = EndType;

        public NbtList(string name)
        {
            Name = name;
        }

        internal override byte TagType => ListType;

        public void Add(NbtTag tag)
        {
            if (items.Count > 0 && tag.TagType != elementType)
            {
                throw new ArgumentException("All items of a list must have the same tag type.");
            }
            elementType = tag.TagType;
            // A named tag has its name cleared here. Real fNbt's NbtList.Add rejects a named tag
            // with an ArgumentException.
            tag.Name = null;
            items.Add(tag);
        }

        public IEnumerator<NbtTag> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void ReadPayload(NbtReader r)
        {
            elementType = r.ReadByte();
            int count = r.ReadInt();
            for (int i = 0; i < count; i++)
            {
                NbtTag tag = Create(elementType, null);
                tag.ReadPayload(r);
                items.Add(tag);
            }
        }

        internal override void WritePayload(NbtWriter w)
        {
            // An empty list keeps the element type it was loaded with (TAG_End if new).
            w.Write(elementType);
            w.WriteInt(items.Count);
            foreach (NbtTag tag in items)
            {
                tag.WritePayload(w);
            }
        }
    }

    public class NbtString : NbtTag
    {
        private string value;

        public NbtString(string name, string value)
        {
            Name = name;
            // A null value is accepted here and later written as an empty string. Real fNbt's
            // NbtString constructor throws ArgumentNullException for null.
            this.value = value;
        }

        public override string StringValue => value;

        internal override byte TagType => 8;

        internal override void ReadPayload(NbtReader r) => value = r.ReadString();

        internal override void WritePayload(NbtWriter w) => w.WriteString(value ?? "");
    }

    // Any other tag type (numbers and arrays), kept as its raw payload bytes.
    internal class NbtRaw : NbtTag
    {
        private static readonly int[] ValueSizes = { 0, 1, 2, 4, 8, 4, 8, 1, 0, 0, 0, 4, 8 };
        private readonly byte type;
        private byte[] payload;

        public NbtRaw(byte type, string name)
        {
            this.type = type;
            Name = name;
        }

        internal override byte TagType => type;

        internal override void ReadPayload(NbtReader r)
        {
            bool isArray = type == 7 || type == 11 || type == 12;
            byte[] prefix = isArray ? r.ReadBytes(4) : new byte[0];
            int count = isArray ? NbtReader.ToInt(prefix) : 1;
            if (count < 0)
            {
                throw new InvalidDataException("Negative NBT array length.");
            }
            byte[] data = r.ReadBytes(count * ValueSizes[type]);
            payload = new byte[prefix.Length + data.Length];
            prefix.CopyTo(payload, 0);
            data.CopyTo(payload, prefix.Length);
        }

        internal override void WritePayload(NbtWriter w) => w.Write(payload);
    }

    internal class NbtReader : BinaryReader
    {
        public NbtReader(Stream s) : base(s)
        {
        }

        public static int ToInt(byte[] b) => (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];

        public override byte[] ReadBytes(int count)
        {
            byte[] b = base.ReadBytes(count);
            if (b.Length != count)
            {
                throw new EndOfStreamException("Unexpected end of NBT data.");
            }
            return b;
        }

        public int ReadInt() => ToInt(ReadBytes(4));

        public override string ReadString()
        {
            byte[] len = ReadBytes(2);
            return Encoding.UTF8.GetString(ReadBytes((len[0] << 8) | len[1]));
        }
    }

    internal class NbtWriter : BinaryWriter
    {
        public NbtWriter(Stream s) : base(s)
        {
        }

        public void WriteInt(int v) => Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });

        public void WriteString(string s)
        {
            byte[] b = Encoding.UTF8.GetBytes(s);
            if (b.Length > ushort.MaxValue)
            {
                throw new ArgumentException("NBT string is too long.");
            }
            Write(new[] { (byte)(b.Length >> 8), (byte)b.Length });
            Write(b);
        }
    }
}
