using System.Collections;

namespace LorvoVel.CodeGen.Models;

/// <summary>
/// 按元素比较相等性的只读数组包装，供增量生成器缓存比较模型。
/// </summary>
public readonly struct EquatableArray<T> : IEquatable<EquatableArray<T>>, IEnumerable<T>
    where T : IEquatable<T>
{
    /// <summary>
    /// 空数组
    /// </summary>
    public static readonly EquatableArray<T> Empty = new(Array.Empty<T>());

    /// <summary>
    /// A default instance holds no array and behaves as empty.
    /// </summary>
    private readonly T[] _array;

    public EquatableArray(T[] array)
    {
        _array = array;
    }

    /// <summary>
    /// 元素个数
    /// </summary>
    public int Length => Items.Length;

    public T this[int index] => Items[index];

    private T[] Items => _array ?? Array.Empty<T>();

    /// <summary>
    /// Element by element, through each element's own Equals.
    /// </summary>
    public bool Equals(EquatableArray<T> other) => Items.SequenceEqual(other.Items);

    public override bool Equals(object obj) => obj is EquatableArray<T> other && Equals(other);

    /// <summary>
    /// Combines the elements' hashes, so arrays equal by Equals hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var item in Items)
        {
            hash.Add(item);
        }

        return hash.ToHashCode();
    }

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Items).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public static bool operator ==(EquatableArray<T> left, EquatableArray<T> right) => left.Equals(right);

    public static bool operator !=(EquatableArray<T> left, EquatableArray<T> right) => !left.Equals(right);
}
