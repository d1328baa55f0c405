using System.Diagnostics.CodeAnalysis;
using System.Reflection;

/// <summary>
/// Provides utility methods for working with enums and their associated linked resources.
/// </summary>
internal static class LinkedResourceUtils
{
    /// <summary>
    /// Retrieves the linked resource associated with the given enum value.
    /// </summary>
    /// <param name="enumValue">The enum value from which to retrieve the linked resource.</param>
    /// <returns>The string value of the linked resource, or an empty string if no linked resource is found.</returns>
    public static string GetLinkedResource(this Enum enumValue)
    {
        LinkedResourceAttribute attribute = enumValue.GetAttributeOfType<LinkedResourceAttribute>();
        // An enum member without the attribute, such as MailLayoutTemplate.None, gives an empty
        // string instead of null.
        return attribute == null ? string.Empty : attribute.LinkedResource;
    }


    /// <summary>
    /// Gets the attribute of the specified type from the given enum value.
    /// </summary>
    /// <typeparam name="T">The type of the attribute to retrieve.</typeparam>
    /// <param name="enumValue">The enum value from which to get the attribute.</param>
    /// <returns>The attribute of the specified type, or null if not found.</returns>
    [return: MaybeNull]
    private static T GetAttributeOfType<T>(this Enum enumValue) where T : Attribute
    {
        Type type = enumValue.GetType();
        // An undefined number prints as digits such as "7", and a flags combination prints as a
        // list. Neither names a member, so GetMember returns an empty array.
        MemberInfo[] membersInfo = type.GetMember(enumValue.ToString());
        // Passing false ignores inherited attributes.
        IEnumerable<T> attributes = membersInfo.Length == 0 ? [] : membersInfo[0].GetCustomAttributes<T>(false);

        // LinkedResourceAttribute disallows multiple uses, so the first attribute found is the
        // only one.
        return attributes.FirstOrDefault();
    }
}
