// Stand-in for the Fasterflect reflection library: only its CallMethod extension, done with System.Reflection.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Fasterflect
{
    public static class MethodExtensions
    {
        // Finds an instance method (any visibility) by name and the runtime types of the arguments, invokes it
        // and returns its result (null for void). A null argument counts as object.
        public static object CallMethod(this object obj, string name, params object[] parameters)
        {
            Type[] types = new Type[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                types[i] = parameters[i] == null ? typeof(object) : parameters[i].GetType();
            }
            MethodInfo method = obj.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
            if (method == null)
            {
                throw new MissingMethodException(obj.GetType().FullName, name);
            }
            try
            {
                return method.Invoke(obj, parameters);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
