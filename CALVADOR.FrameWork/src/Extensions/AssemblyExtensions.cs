/*
 * Reflection filters over an assembly's exported types, matched on each type's direct base class.
 * Both return null for a null assembly instead of throwing. Repository's OnModelCreating uses
 * GainGeneric to find entity configuration classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using CALVADOR.FrameWork;

namespace CALVADOR.FrameWork.Extensions
{
    public static class AssemblyExtensions
    {
        public static IEnumerable<Type> GainGeneric(this Assembly assembly)
        {
            if (assembly == null)
                return null;
            // Matches classes whose immediate base is a constructed generic class, such as Foo :
            // EntityTypeConfiguration<Bar>.
            return assembly.GetExportedTypes().Where(g => g.BaseType != null && g.BaseType.IsGenericType && g.BaseType.IsClass && !g.BaseType.IsInterface);
        }

        public static IEnumerable<Type> GetBaseClass(this Assembly assembly)
        {
            if (assembly == null)
                return null;
            return assembly.GetExportedTypes().Where(g => g.BaseType != null && g.BaseType.IsClass && g.BaseType.IsPublic && !g.BaseType.IsInterface);

        }
    }
}
