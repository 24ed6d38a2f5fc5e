/*
 * Finds methods and fields by name through reflection, then invokes, reads or writes them. A
 * missing member or a thrown exception is logged through SLog and reported as false or a default
 * value. The public overloads differ only in binding flags: no suffix means public instance, P
 * means non-public instance and S means non-public static. They all funnel into getCall, call,
 * GetField, GetFieldS, TryGetField or SetField. Those pick the type to search, resolve the member
 * and catch exceptions.
 */
using System;
using System.Reflection;

public static class ReflectionHelper
{
    public static bool InstanceOf(Type target, Type superClass)
    {
        // Walks the BaseType chain starting at target itself, so equal types match. Interfaces are
        // not checked.
        var type = target;
        do
        {
            if (type == superClass)
                return true;
            type = type.BaseType;
        } while (type != null);
        return false;
    }

    public static bool GetCall<VALUE>(object target, string method, out VALUE result, params object[] args)
          => getCall<VALUE>(target, method, out result, types: null, flags: BindingFlags.Public | BindingFlags.Instance, args: args);

    public static bool GetCall<VALUE>(object target, string method, out VALUE result, Type[] types, object[] args)
        => getCall<VALUE>(target, method, out result, types: types, flags: BindingFlags.Public | BindingFlags.Instance, args: args);

    public static bool GetCallP<VALUE>(object target, string method, out VALUE result, params object[] args)
        => getCall<VALUE>(target, method, out result, types: null, flags: BindingFlags.NonPublic | BindingFlags.Instance, args: args);

    public static bool GetCallP<VALUE>(object target, string method, out VALUE result, Type[] types, object[] args)
        => getCall<VALUE>(target, method, out result, types: types, flags: BindingFlags.NonPublic | BindingFlags.Instance, args: args);

    /// <summary>
    /// Searches the given type rather than target's runtime type. This lets a private method
    /// declared on a base class be found, since reflection on a derived type does not return
    /// private members of its bases.
    /// </summary>
    public static bool GetCallP<VALUE>(Type type, object target, string method, out VALUE result, Type[] types, object[] args)
        => getCall<VALUE>(type, target, method, out result, types: types, flags: BindingFlags.NonPublic | BindingFlags.Instance, args: args);

    public static bool GetCallS<TYPE, VALUE>(string method, out VALUE result, params object[] args)
       => getCall<VALUE>(typeof(TYPE), null, method, out result, types: null, flags: BindingFlags.NonPublic | BindingFlags.Static, args: args);

    public static bool GetCallS<TYPE, VALUE>(string method, out VALUE result, Type[] types, object[] args)
        => getCall<VALUE>(typeof(TYPE), null, method, out result, types: types, flags: BindingFlags.NonPublic | BindingFlags.Static, args: args);

    public static bool GetCallS<VALUE>(Type type, string method, out VALUE result, params object[] args)
        => getCall<VALUE>(type, null, method, out result, types: null, flags: BindingFlags.NonPublic | BindingFlags.Static, args: args);

    public static bool GetCallS<VALUE>(Type type, string method, out VALUE result, Type[] types, object[] args)
        => getCall<VALUE>(type, null, method, out result, types: types, flags: BindingFlags.NonPublic | BindingFlags.Static, args: args);

    /// <summary>
    /// Always searches the runtime type of target, so target must not be null here.
    /// </summary>
    static bool getCall<VALUE>(object target, string methodName, out VALUE result, Type[] types, object[] args, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
      => getCall<VALUE>(target.GetType(), target, methodName, out result, types: types, flags: flags, args: args);

    static bool getCall<VALUE>(Type targetType, object target, string methodName, out VALUE result, Type[] types, object[] args, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
    {
        // Assigned before the try, so every failure, including a failed cast, leaves result at its
        // default.
        result = default(VALUE);
        try
        {
            MethodInfo method = null;
            if (args != null && args.Length > 0)
            {
                if (types == null)
                {
                    types = new Type[args.Length];
                    // Without explicit types, parameter types come from the arguments' runtime
                    // types. A null argument therefore throws here, and the call is logged and
                    // returns false; passing types avoids this.
                    for (int i = 0; i < args.Length; i++) types[i] = args[i].GetType();
                }
                method = targetType.GetMethod(methodName, flags, null, types, null);
            }
            else
            {
                // With no arguments the lookup is by name only. If several overloads share the
                // name, GetMethod throws AmbiguousMatchException, which is caught and logged.
                method = targetType.GetMethod(methodName, flags);
            }

            if (method != null)
            {
                // Exceptions from the invoked method arrive wrapped in TargetInvocationException.
                // A return value that is not exactly a VALUE (for example a boxed int cast to
                // long) throws InvalidCastException. Both are caught below.
                result = (VALUE)method.Invoke(target, args);
                return true;
            }

            SLog.Error("ReflectionHelper: Not Found MEthod " + methodName + " / " + flags.ToString() + " / " + args.Length.ToString());
        }
        catch (Exception e)
        {
            SLog.Exception(e);
        }
        return false;
    }

    /// <summary>
    /// The invoked method's return value is discarded. Only whether it was found and ran without
    /// throwing is reported.
    /// </summary>
    public static bool Call<T>(T target, string method, params object[] args) => call<T>(target, method, null, args, flags: BindingFlags.Public | BindingFlags.Instance);

    public static bool Call<T>(T target, string method, Type[] types, params object[] args) => call<T>(target, method, types, args, flags: BindingFlags.Public | BindingFlags.Instance);

    public static bool CallP<T>(T target, string method, params object[] args) => call<T>(target, method, null, args, flags: BindingFlags.NonPublic | BindingFlags.Instance);

    public static bool CallP<T>(T target, string method, Type[] types, params object[] args) => call<T>(target, method, types, args, flags: BindingFlags.NonPublic | BindingFlags.Instance);

    public static bool CallS<T>(string method, params object[] args) => call(typeof(T), null, method, null, args, flags: BindingFlags.NonPublic | BindingFlags.Static);

    public static bool CallS<T>(string method, Type[] types, params object[] args) => call(typeof(T), null, method, types, args, flags: BindingFlags.NonPublic | BindingFlags.Static);

    public static bool CallS(Type type, string method, params object[] args) => call(type, null, method, null, args, flags: BindingFlags.NonPublic | BindingFlags.Static);

    public static bool CallS(Type type, string method, Type[] types, params object[] args) => call(type, null, method, types, args, flags: BindingFlags.NonPublic | BindingFlags.Static);

    static bool call<T>(T target, string methodName, Type[] types, object[] args, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
    {
        // The static type T is searched unless T is object. A target typed as a base class is
        // therefore searched only on that base, so a non-public method declared on the derived
        // class is not found; passing the target as object uses its runtime type.
        var type = typeof(T) == typeof(object) ? target.GetType() : typeof(T);
        return call(type, target, methodName, types, args, flags);
    }

    static bool call(Type targetType, object target, string methodName, Type[] types, object[] args, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
    {
        try
        {
            MethodInfo method = null;
            if (args != null && args.Length > 0)
            {
                if (types == null)
                {
                    types = new Type[args.Length];
                    for (int i = 0; i < args.Length; i++) types[i] = args[i].GetType();
                }
                method = targetType.GetMethod(methodName, flags, null, types, null);
            }
            else
            {
                method = targetType.GetMethod(methodName, flags);
            }

            if (method != null)
            {
                method.Invoke(target, args);
                return true;
            }

            SLog.Error("ReflectionHelper: Not Found MEthod " + methodName + " / " + flags.ToString() + " / " + args.Length.ToString());
        }
        catch (Exception e)
        {
            SLog.Exception(e);
        }
        return false;
    }

    public static F GetFieldP<F>(object target, string fieldName, bool useParent = false)
    => GetField<F>(target, fieldName, flags: BindingFlags.NonPublic | BindingFlags.Instance, useParent: useParent);

    public static F GetField<F>(object target, string fieldName, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance, bool useParent = false)
    {
        if (target != null)// UnityEngine.Object 는 null일때 GetType이 제대로 처리 안됨.
        {
            try
            {
                var type = target.GetType();
                while (true)
                {
                    // Reflection does not return private fields declared on base classes. With
                    // useParent the loop retries on each base type, stopping before System.Object;
                    // without it only the runtime type is searched.
                    var field = type.GetField(fieldName, flags);
                    if (field != null)
                    {
                        // A value that is not an F throws InvalidCastException, which is logged
                        // and yields default(F).
                        return (F)field.GetValue(target);
                    }
                    if (!useParent)
                        break;
                    if (type.BaseType == typeof(object))
                        break;

                    type = type.BaseType;
                }
                SLog.Error("ReflectionHelper: Not Found Field " + fieldName + " / " + flags.ToString());
            }
            catch (Exception e)
            {
                SLog.Exception(e);
            }
        }
        return default(F);
    }

    public static F GetFieldS<F>(Type targetType, string fieldName, BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic)
    {
        try
        {
            var field = targetType.GetField(fieldName, flags);
            if (field != null)
            {
                // Null instance, because only static fields are requested by default.
                return (F)field.GetValue(null);
            }
            SLog.Error("ReflectionHelper: Not Found Field " + fieldName + " / " + flags.ToString());
        }
        catch (Exception e)
        {
            SLog.Exception(e);
        }
        return default(F);
    }

    public static bool TryGetFieldP<T>(T target, string fieldName, out object value)
        => TryGetField<T>(target, fieldName, out value, flags: BindingFlags.NonPublic | BindingFlags.Instance);

    /// <summary>
    /// Passes default(T), a null target for reference types. If T is object, the GetType call on
    /// that null target throws and the result is false.
    /// </summary>
    public static bool TryGetFieldS<T>(string fieldName, out object value)
        => TryGetField<T>(default(T), fieldName, out value, flags: BindingFlags.NonPublic | BindingFlags.Static);

    public static bool TryGetField<T>(T target, string fieldName, out object value, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
    {
        try
        {
            var type = typeof(T) == typeof(object) ? target.GetType() : typeof(T);

            var field = type.GetField(fieldName, flags);
            if (field != null)
            {
                value = field.GetValue(target);
                return true;
            }
            SLog.Error("ReflectionHelper: Not Found Field " + fieldName + " / " + flags.ToString());
        }
        catch (Exception e)
        {
            SLog.Exception(e);
        }

        // Reached after a missing field or any exception, so value is always assigned.
        value = null;
        return false;
    }

    public static bool TryGetFieldP<T, F>(T target, string fieldName, out F value)
        => TryGetField<T, F>(target, fieldName, out value, flags: BindingFlags.NonPublic | BindingFlags.Instance);

    public static bool TryGetFieldS<T, F>(string fieldName, out F value)
        => TryGetField<T, F>(default(T), fieldName, out value, flags: BindingFlags.NonPublic | BindingFlags.Static);

    public static bool TryGetField<T, F>(T target, string fieldName, out F value, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
    {
        try
        {
            var type = typeof(T) == typeof(object) ? target.GetType() : typeof(T);

            var field = type.GetField(fieldName, flags);
            if (field != null)
            {
                value = (F)field.GetValue(target);
                return true;
            }
            SLog.Error("ReflectionHelper: Not Found Field " + fieldName + " / " + flags.ToString());
        }
        catch (Exception e)
        {
            SLog.Exception(e);
        }
        value = default(F);
        return false;
    }

    public static bool SetFieldP<T>(T target, string fieldName, object value) => SetField<T>(target, fieldName, value, flags: BindingFlags.NonPublic | BindingFlags.Instance);

    public static bool SetFieldS<T>(string fieldName, object value) => SetField<T>(default(T), fieldName, value, flags: BindingFlags.NonPublic | BindingFlags.Static);

    public static bool SetField<T>(T target, string fieldName, object value, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
    {
        try
        {
            var type = typeof(T) == typeof(object) ? target.GetType() : typeof(T);

            var field = type.GetField(fieldName, flags);
            if (field != null)
            {
                // If T is a struct, target was boxed when passed in. The field is written on that
                // copy, and the caller's variable stays unchanged.
                field.SetValue(target, value);
                return true;
            }
            SLog.Error("ReflectionHelper: Not Found Field " + fieldName + " / " + flags.ToString());
        }
        catch (Exception e)
        {
            SLog.Exception(e);
        }
        return false;
    }
}
