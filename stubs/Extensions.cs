/*
 * Replacement for InovarMais.Core.Extensions: the text of an enum value's Description attribute,
 * or its name when it has none.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace InovarMais.Core.Extensions
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum valor)
        {
            var atributo = valor.GetType().GetField(valor.ToString())?.GetCustomAttribute<DescriptionAttribute>();
            return atributo == null ? valor.ToString() : atributo.Description;
        }
    }
}
