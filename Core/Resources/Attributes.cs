/*
 * Reflection helpers that find attributes of a requested type T on a type, an object's runtime
 * type, a field or a property. Single lookups return the first matching instance or null. The
 * array helpers gather at most one attribute per member, plus every matching one on the type
 * itself in GetAttributes, and return an empty array when nothing matches. Member lookups go
 * through the FieldInfo and PropertyInfo overloads, which request inherited attributes too.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Core.Resources;

public static class Attributes
{
    /// <summary>
    /// Reads T1's attributes, inherited ones included, and returns the first that is a T.
    /// </summary>
    public static T? GetAttribute<T, T1>()
        where T : Attribute
    {
        var attributes = typeof(T1).GetCustomAttributes();

        foreach (var attribute in attributes)
        {
            if (attribute is T attributeTarget)
            {
                return attributeTarget;
            }
        }

        return null;
    }
    public static T? GetAttribute<T>(Type @object) where T : Attribute
    {
        // When T is applied several times, only the first instance comes back.
        if (!Attribute.IsDefined(@object, typeof(T)))
            return null;

        var attributes = Attribute.GetCustomAttributes(@object, typeof(T));

        foreach (var attribute in attributes)
        {
            if (attribute is T attributeTarget)
            {
                return attributeTarget;
            }
        }

        return null;
    }
    /// <summary>
    /// Pairs each public property from GetProperties(), static ones included, with the first T
    /// found on it.
    /// </summary>
    public static (T, PropertyInfo)[]? GetAttributesWithProperties<T>(Type @object, BindingFlags bindingAttr = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
        where T : Attribute
    {
        var attributesProperties = new List<(T, PropertyInfo)>();

        var properties = @object.GetProperties();
        foreach (PropertyInfo property in properties)
        {
            // Verifica se a propriedade tem o atributo desejado
            if (!Attribute.IsDefined(property, typeof(T)))
                continue;

            T? attribute = GetAttribute<T>(property, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            if (attribute != null)
                attributesProperties.Add((attribute, property));
        }
        return attributesProperties.ToArray();
    }
    public static T[]? GetAttributes<T>(Type @object, BindingFlags bindingAttr = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) where T : Attribute
    {
        var attributes = new List<T>();

        if (Attribute.IsDefined(@object, typeof(T)))
        {
            // Keeps every T applied to the type itself, then adds the first T from each public
            // property.
            var typeAttributes = Attribute.GetCustomAttributes(@object, typeof(T));

            foreach (var attribute in typeAttributes)
            {
                if (attribute is T attributeTarget)
                    attributes.Add(attributeTarget);
            }
        }

        var properties = @object.GetProperties();
        foreach (PropertyInfo property in properties)
        {
            // Verifica se a propriedade tem o atributo desejado
            if (!Attribute.IsDefined(property, typeof(T)))
                continue;

            T? attribute = GetAttribute<T>(property, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            if (attribute != null)
                attributes.Add(attribute);
        }
        return attributes.ToArray();
    }

    public static T? GetAttribute<T>(object obj) where T : Attribute
    {
        // Uses the runtime type, so an instance passed through a base-class reference is checked
        // against its own class, with inherited attributes included.
        var attributes = obj.GetType().GetCustomAttributes();

        foreach (var attribute in attributes)
        {
            if (attribute is T attributeTarget)
            {
                return attributeTarget;
            }
        }

        return null;
    }

    public static T? GetAttribute<T>(FieldInfo field, BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) where T : Attribute
    {
        object[] attributes = field.GetCustomAttributes(true);

        foreach (object attr in attributes)
        {
            if (attr is T attribute)
                return attribute;
        }

        return null;
    }

    public static T? GetAttribute<T>(PropertyInfo prop, BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) where T : Attribute
    {
        object[] attributes = prop.GetCustomAttributes(true);

        foreach (object attr in attributes)
        {
            if (attr is T attribute)
                return attribute;
        }

        return null;
    }

    public static T[]? GetFieldAttributes<T, T1>(BindingFlags bindingAttr = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
        where T : Attribute
    {
        var attributes = new List<T>();
        // The default flags return instance fields only; attributes on enum members, which are
        // public static fields, need BindingFlags.Public | BindingFlags.Static.
        var fields = typeof(T1).GetFields(bindingAttr);

        foreach (var prop in fields)
        {
            var attribute = GetAttribute<T>(prop, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (attribute != null)
                attributes.Add(attribute);
        }
        return attributes.ToArray();
    }
    public static T[]? GetPropertiesAttributes<T, T1>(BindingFlags bindingAttr = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) where T : Attribute
    {
        var attributes = new List<T>();
        // Static properties are scanned only when BindingFlags.Static is passed in.
        var properties = typeof(T1).GetProperties(bindingAttr);

        foreach (var prop in properties)
        {
            var attribute = GetAttribute<T>(prop, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (attribute != null)
                attributes.Add(attribute);
        }
        return attributes.ToArray();
    }

}
