// Stand-in for the FlexBuffers library (not served): a reader and writer of the FlexBuffers binary format, with the members FlexBufferChannel uses.
using System.Buffers.Binary;
using System.Collections;
using System.Text;

namespace FlexBuffers;

/// <summary>
/// Value types of the format; the number is the upper six bits of a packed type byte.
/// </summary>
public enum Type : byte
{
    Null = 0, Int = 1, Uint = 2, Float = 3, Key = 4, String = 5,
    IndirectInt = 6, IndirectUInt = 7, IndirectFloat = 8, Map = 9, Vector = 10,
    VectorInt = 11, VectorUInt = 12, VectorFloat = 13, VectorKey = 14, VectorString = 15,
    VectorInt2 = 16, VectorUInt2 = 17, VectorFloat2 = 18,
    VectorInt3 = 19, VectorUInt3 = 20, VectorFloat3 = 21,
    VectorInt4 = 22, VectorUInt4 = 23, VectorFloat4 = 24,
    Blob = 25, Bool = 26, VectorBool = 36
}

public static class TypesUtil
{
    /// <summary>
    /// Types whose elements are reached by index: untyped, typed and fixed vectors, and maps
    /// (through their values).
    /// </summary>
    public static bool IsAVector(Type type)
    {
        return type is Type.Vector or Type.Map or Type.VectorBool || (type >= Type.VectorInt && type <= Type.VectorFloat4);
    }

    internal static bool IsInline(Type type) => type <= Type.Float || type == Type.Bool;

    internal static int FixedLength(Type type) => type >= Type.VectorInt2 && type <= Type.VectorFloat4 ? (type - Type.VectorInt2) / 3 + 2 : 0;

    internal static Type ElementType(Type type) => type switch
    {
        Type.VectorBool => Type.Bool,
        Type.VectorKey => Type.Key,
        Type.VectorString => Type.String,
        _ when type >= Type.VectorInt2 => (Type)((type - Type.VectorInt2) % 3 + (int)Type.Int),
        _ => (Type)(type - Type.VectorInt + (int)Type.Int)
    };

    internal static long ReadLong(byte[] buffer, int offset, int width) => width switch
    {
        1 => (sbyte)buffer[offset],
        2 => BinaryPrimitives.ReadInt16LittleEndian(buffer.AsSpan(offset)),
        4 => BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(offset)),
        _ => BinaryPrimitives.ReadInt64LittleEndian(buffer.AsSpan(offset))
    };

    internal static ulong ReadULong(byte[] buffer, int offset, int width) => width switch
    {
        1 => buffer[offset],
        2 => BinaryPrimitives.ReadUInt16LittleEndian(buffer.AsSpan(offset)),
        4 => BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(offset)),
        _ => BinaryPrimitives.ReadUInt64LittleEndian(buffer.AsSpan(offset))
    };

    internal static double ReadDouble(byte[] buffer, int offset, int width) => width == 4
        ? BinaryPrimitives.ReadSingleLittleEndian(buffer.AsSpan(offset))
        : BinaryPrimitives.ReadDoubleLittleEndian(buffer.AsSpan(offset));
}

/// <summary>
/// One value inside a buffer: the slot it sits in (offset, parent width) and, for values stored
/// elsewhere, the width of the target.
/// </summary>
public readonly struct FlxValue
{
    private readonly byte[] _buffer;
    private readonly int _offset;
    private readonly int _parentWidth;
    private readonly int _byteWidth;

    public Type ValueType { get; }

    internal FlxValue(byte[] buffer, int offset, int parentWidth, byte packedType)
        : this(buffer, offset, parentWidth, 1 << (packedType & 3), (Type)(packedType >> 2))
    {
    }

    internal FlxValue(byte[] buffer, int offset, int parentWidth, int byteWidth, Type type)
    {
        _buffer = buffer;
        _offset = offset;
        _parentWidth = parentWidth;
        _byteWidth = byteWidth;
        ValueType = type;
    }

    /// <summary>
    /// The root: the buffer ends with the root slot, its packed type and its width.
    /// </summary>
    public static FlxValue FromBytes(byte[] bytes)
    {
        if (bytes == null || bytes.Length < 3)
        {
            throw new ArgumentException("A FlexBuffer has at least three bytes.", nameof(bytes));
        }
        var width = bytes[^1];
        return new FlxValue(bytes, bytes.Length - 2 - width, width, bytes[^2]);
    }

    public bool IsNull => ValueType == Type.Null;

    private int Indirect => _offset - (int)TypesUtil.ReadULong(_buffer, _offset, _parentWidth);

    public long AsLong => ValueType switch
    {
        Type.Int => TypesUtil.ReadLong(_buffer, _offset, _parentWidth),
        Type.Uint or Type.Bool => (long)TypesUtil.ReadULong(_buffer, _offset, _parentWidth),
        Type.IndirectInt => TypesUtil.ReadLong(_buffer, Indirect, _byteWidth),
        Type.IndirectUInt => (long)TypesUtil.ReadULong(_buffer, Indirect, _byteWidth),
        Type.Float or Type.IndirectFloat => (long)AsDouble,
        Type.Null => 0,
        _ => throw new InvalidOperationException($"{ValueType} is not a number.")
    };

    public double AsDouble => ValueType switch
    {
        Type.Float => TypesUtil.ReadDouble(_buffer, _offset, _parentWidth),
        Type.IndirectFloat => TypesUtil.ReadDouble(_buffer, Indirect, _byteWidth),
        _ => AsLong
    };

    public bool AsBool => AsLong != 0;

    public string AsString
    {
        get
        {
            var start = Indirect;
            if (ValueType == Type.Key)
            {
                return Encoding.UTF8.GetString(_buffer, start, Array.IndexOf(_buffer, (byte)0, start) - start);
            }
            if (ValueType != Type.String)
            {
                throw new InvalidOperationException($"{ValueType} is not a string.");
            }
            return Encoding.UTF8.GetString(_buffer, start, (int)TypesUtil.ReadULong(_buffer, start - _byteWidth, _byteWidth));
        }
    }

    public byte[] AsBlob
    {
        get
        {
            if (ValueType != Type.Blob)
            {
                throw new InvalidOperationException($"{ValueType} is not a blob.");
            }
            var start = Indirect;
            return _buffer.AsSpan(start, (int)TypesUtil.ReadULong(_buffer, start - _byteWidth, _byteWidth)).ToArray();
        }
    }

    public FlxVector AsVector
    {
        get
        {
            if (!TypesUtil.IsAVector(ValueType))
            {
                throw new InvalidOperationException($"{ValueType} is not a vector.");
            }
            return new FlxVector(_buffer, Indirect, _byteWidth, ValueType);
        }
    }
}

/// <summary>
/// Elements of a vector or map. Untyped vectors and maps keep one packed type byte per element
/// after the elements; typed vectors share one element type.
/// </summary>
public readonly struct FlxVector : IEnumerable<FlxValue>
{
    private readonly byte[] _buffer;
    private readonly int _offset;
    private readonly int _byteWidth;
    private readonly Type _type;

    public int Length { get; }

    internal FlxVector(byte[] buffer, int offset, int byteWidth, Type type)
    {
        _buffer = buffer;
        _offset = offset;
        _byteWidth = byteWidth;
        _type = type;
        var fixedLength = TypesUtil.FixedLength(type);
        Length = fixedLength > 0 ? fixedLength : (int)TypesUtil.ReadULong(buffer, offset - byteWidth, byteWidth);
    }

    public FlxValue this[int index]
    {
        get
        {
            if (index < 0 || index >= Length)
            {
                throw new IndexOutOfRangeException($"Index {index} is outside a vector of {Length}.");
            }
            var elementOffset = _offset + index * _byteWidth;
            return _type is Type.Vector or Type.Map
                ? new FlxValue(_buffer, elementOffset, _byteWidth, _buffer[_offset + Length * _byteWidth + index])
                : new FlxValue(_buffer, elementOffset, _byteWidth, 1, TypesUtil.ElementType(_type));
        }
    }

    public IEnumerator<FlxValue> GetEnumerator()
    {
        for (var i = 0; i < Length; i++)
        {
            yield return this[i];
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>
/// Adds the elements of the vector being built.
/// </summary>
public interface IFlexBufferVectorBuilder
{
    void AddNull();

    void Add(long value);

    void Add(ulong value);

    void Add(double value);

    void Add(bool value);

    void Add(string value);

    void Add(byte[] value);

    void Vector(Action<IFlexBufferVectorBuilder> build);
}

/// <summary>
/// This stub builds only vectors, with a vector as the root. The library's builder also writes
/// maps.
/// </summary>
public static class FlexBufferBuilder
{
    /// <summary>
    /// A buffer whose root is the vector the action builds.
    /// </summary>
    public static byte[] Vector(Action<IFlexBufferVectorBuilder> build)
    {
        var builder = new Builder();
        builder.Vector(build);
        return builder.Finish();
    }

    /// <summary>
    /// Strings, blobs and vectors are written to the buffer as soon as they are complete; the
    /// elements of the open vectors wait on a stack until their vector ends and its width is known.
    /// </summary>
    private sealed class Builder : IFlexBufferVectorBuilder
    {
        private readonly List<byte> _buffer = new();
        private readonly List<StackValue> _stack = new();

        /// <summary>
        /// An element waiting for its vector: an inline scalar (Value, Width = bytes it needs) or
        /// a reference to a written object (Value = its position, Width = its own width).
        /// </summary>
        private readonly record struct StackValue(Type Type, ulong Value, int Width)
        {
            public int ElementWidth(int bufferSize, int index)
            {
                if (TypesUtil.IsInline(Type))
                {
                    return Width;
                }
                for (var width = 1; width < 8; width *= 2)
                {
                    var offset = (ulong)(bufferSize + Padding(bufferSize, width) + index * width) - Value;
                    if (offset < 1UL << (8 * width))
                    {
                        return width;
                    }
                }
                return 8;
            }

            public byte PackedType(int parentWidth)
            {
                var width = TypesUtil.IsInline(Type) ? Math.Max(Width, parentWidth) : Width;
                return (byte)(((int)Type << 2) | System.Numerics.BitOperations.Log2((uint)width));
            }
        }

        private static int Padding(int size, int width) => -size & (width - 1);

        private static int WidthOf(ulong value) => value <= byte.MaxValue ? 1 : value <= ushort.MaxValue ? 2 : value <= uint.MaxValue ? 4 : 8;

        private static int WidthOf(long value) => value is >= sbyte.MinValue and <= sbyte.MaxValue ? 1 : value is >= short.MinValue and <= short.MaxValue ? 2 : value is >= int.MinValue and <= int.MaxValue ? 4 : 8;

        public void AddNull() => _stack.Add(new StackValue(Type.Null, 0, 1));

        public void Add(long value) => _stack.Add(new StackValue(Type.Int, (ulong)value, WidthOf(value)));

        public void Add(ulong value) => _stack.Add(new StackValue(Type.Uint, value, WidthOf(value)));

        public void Add(double value) => _stack.Add(new StackValue(Type.Float, (ulong)BitConverter.DoubleToInt64Bits(value), (float)value == value ? 4 : 8));

        public void Add(bool value) => _stack.Add(new StackValue(Type.Bool, value ? 1UL : 0UL, 1));

        public void Add(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            AddSized(Type.String, bytes, bytes.Length);
            _buffer.Add(0);
        }

        public void Add(byte[] value) => AddSized(Type.Blob, value, value.Length);

        private void AddSized(Type type, byte[] bytes, int size)
        {
            var width = Align(WidthOf((ulong)size));
            Write((ulong)size, width);
            _stack.Add(new StackValue(type, (ulong)_buffer.Count, width));
            _buffer.AddRange(bytes);
        }

        public void Vector(Action<IFlexBufferVectorBuilder> build)
        {
            var start = _stack.Count;
            build(this);
            var count = _stack.Count - start;

            var width = WidthOf((ulong)count);
            for (var i = 0; i < count; i++)
            {
                width = Math.Max(width, _stack[start + i].ElementWidth(_buffer.Count, i + 1));
            }
            Align(width);
            Write((ulong)count, width);
            var position = _buffer.Count;
            for (var i = 0; i < count; i++)
            {
                WriteElement(_stack[start + i], width);
            }
            for (var i = 0; i < count; i++)
            {
                _buffer.Add(_stack[start + i].PackedType(width));
            }
            _stack.RemoveRange(start, count);
            _stack.Add(new StackValue(Type.Vector, (ulong)position, width));
        }

        public byte[] Finish()
        {
            var root = _stack[0];
            var width = Align(root.ElementWidth(_buffer.Count, 0));
            WriteElement(root, width);
            _buffer.Add(root.PackedType(width));
            _buffer.Add((byte)width);
            return _buffer.ToArray();
        }

        private int Align(int width)
        {
            _buffer.AddRange(new byte[Padding(_buffer.Count, width)]);
            return width;
        }

        private void WriteElement(StackValue value, int width)
        {
            if (value.Type == Type.Float)
            {
                var number = BitConverter.Int64BitsToDouble((long)value.Value);
                Write(width == 4 ? BitConverter.SingleToUInt32Bits((float)number) : (ulong)BitConverter.DoubleToInt64Bits(number), width);
            }
            else
            {
                Write(TypesUtil.IsInline(value.Type) ? value.Value : (ulong)_buffer.Count - value.Value, width);
            }
        }

        /// <summary>
        /// The low bytes of the value, little-endian; a negative Int keeps its two's complement.
        /// </summary>
        private void Write(ulong value, int width)
        {
            for (var i = 0; i < width; i++)
            {
                _buffer.Add((byte)(value >> (8 * i)));
            }
        }
    }
}
