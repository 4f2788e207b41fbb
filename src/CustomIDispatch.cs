/*
 * Exposes a managed object to late-bound COM callers by answering every IReflect query with the
 * reflection data of the object's runtime type. A COM IDispatch call arrives as InvokeMember,
 * which hands its name, flags, binder and arguments unchanged to Type.InvokeMember. Since GetType
 * returns the runtime type, a derived class exposes its own public members, not only those
 * declared here.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Galmevik
{
    //lets the webuilib_plugin call a managed object late-bound: COM's IDispatch reaches it through
    //IReflect, and each member is looked up on the object's own type, so a call by name picks the
    //overload that fits its arguments
    [ComVisible(true)]
    public class CustomIDispatch : IReflect
    {
        public Type UnderlyingSystemType
        {
            // Reports the runtime type, so a caller that reflects over UnderlyingSystemType sees
            // the derived class rather than CustomIDispatch.
            get { return GetType(); }
        }

        /// <summary>
        /// Each lookup forwards its arguments unchanged; a name the runtime type lacks yields null
        /// or an empty array, as Type's own methods do.
        /// </summary>
        public FieldInfo GetField(String name, BindingFlags bindingAttr) { return GetType().GetField(name, bindingAttr); }
        public FieldInfo[] GetFields(BindingFlags bindingAttr) { return GetType().GetFields(bindingAttr); }
        public MemberInfo[] GetMember(String name, BindingFlags bindingAttr) { return GetType().GetMember(name, bindingAttr); }
        public MemberInfo[] GetMembers(BindingFlags bindingAttr) { return GetType().GetMembers(bindingAttr); }
        public MethodInfo GetMethod(String name, BindingFlags bindingAttr) { return GetType().GetMethod(name, bindingAttr); }
        public MethodInfo GetMethod(String name, BindingFlags bindingAttr, Binder binder, Type[] types, ParameterModifier[] modifiers) { return GetType().GetMethod(name, bindingAttr, binder, types, modifiers); }
        public MethodInfo[] GetMethods(BindingFlags bindingAttr) { return GetType().GetMethods(bindingAttr); }
        public PropertyInfo[] GetProperties(BindingFlags bindingAttr) { return GetType().GetProperties(bindingAttr); }
        public PropertyInfo GetProperty(String name, BindingFlags bindingAttr) { return GetType().GetProperty(name, bindingAttr); }
        public PropertyInfo GetProperty(String name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers) { return GetType().GetProperty(name, bindingAttr, binder, returnType, types, modifiers); }

        public Object InvokeMember(String name, BindingFlags invokeAttr, Binder binder, Object target, Object[] args, ParameterModifier[] modifiers, CultureInfo culture, String[] namedParameters)
        {
            // target is passed on as given, so the caller supplies the instance to call; with a
            // null binder the default binder picks the overload whose parameters accept args, and
            // Type.InvokeMember throws when none matches.
            return GetType().InvokeMember(name, invokeAttr, binder, target, args, modifiers, culture, namedParameters);
        }
    }
}
