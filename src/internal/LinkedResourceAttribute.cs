using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Attribute used to specify a linked resource for an enum value.
/// </summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
internal class LinkedResourceAttribute : Attribute
{
    /// <summary>
    /// The default instance of the LinkedResourceAttribute.
    /// </summary>
    public static readonly LinkedResourceAttribute Default = new LinkedResourceAttribute();

    /// <summary>
    /// Initializes a new instance of the <see cref="LinkedResourceAttribute"/> class with a default empty linked resource value.
    /// </summary>
    public LinkedResourceAttribute()
          : this(string.Empty)
    {
        // Empty
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="LinkedResourceAttribute"/> class.
    /// </summary>
    /// <param name="linkedResource">The linked resource value.</param>
    public LinkedResourceAttribute(string linkedResource)
    {
        // A null value is stored as given. GetHashCode then returns 0, and Equals matches another
        // null.
        LinkedResourceValue = linkedResource;
    }


    /// <summary>
    /// Gets the linked resource value.
    /// </summary>
    public virtual string LinkedResource
    {
        // This is virtual so a subclass can compute the value. Equals and GetHashCode read this
        // property instead of the stored field.
        get { return LinkedResourceValue; }
    }


    /// <summary>
    /// Gets or sets the linked resource value.
    /// </summary>
    protected string LinkedResourceValue { get; set; }


    /// <summary>
    /// Determines whether the specified object is equal to the current instance of the LinkedResourceAttribute class.
    /// </summary>
    /// <param name="obj">The object to compare with the current instance.</param>
    /// <returns>True if the specified object is equal to the current instance; otherwise, false.</returns>
    public override bool Equals([NotNullWhen(true)] object? obj)
    {
        LinkedResourceAttribute? other = obj as LinkedResourceAttribute;
        // The comparison is ordinal to match GetHashCode, so equal attributes hash alike. A
        // subclass holding the same value also counts as equal.
        return other != null
          && string.Equals(other.LinkedResource, LinkedResource, StringComparison.Ordinal);
    }


    /// <summary>
    /// Gets the hash code for the current instance of the LinkedResourceAttribute class.
    /// </summary>
    /// <returns>The hash code for the current instance.</returns>
    public override int GetHashCode()
    {
        // We're calling GetHashCode on the string to resolve CA1307:
        // This could create culture specific issues.
        // GetHashCode of 'LinkedResource' defaults to 'StringComparison.Ordinal'.
        return LinkedResource?.GetHashCode(StringComparison.Ordinal) ?? 0;
    }


    /// <summary>
    /// Determines whether the current instance of the LinkedResourceAttribute class is the default attribute.
    /// </summary>
    /// <returns>True if the current instance is the default attribute; otherwise, false.</returns>
    public override bool IsDefaultAttribute()
    {
        // Default holds an empty string, so any attribute whose value is empty counts as the
        // default.
        return Equals(Default);
    }
}
