/*
 * Groups a value with the dependency property, target, reflected property, type, converter and
 * resource key it belongs to; Empty is one shared instance with every field left unset.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;

public sealed class ResourceInfo
{
    private object value;
    private DependencyProperty property;
    private DependencyObject target;
    private PropertyInfo propertyInfo;
    private Type propertyType;
    private TypeConverter converter;
    private string resourceKey;

    public static readonly ResourceInfo Empty = new ResourceInfo();
}
