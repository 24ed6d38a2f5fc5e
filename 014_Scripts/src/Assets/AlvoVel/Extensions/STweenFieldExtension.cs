/*
 * Starts a tween on a public field or property of any object, where the member is picked by its
 * name at run time. Each public method looks up the member with reflection, checking fields first
 * and properties second, and pairs it with the target object in a Tuple. It passes that pair, a
 * start value, an end value, the duration and a cached setter delegate to STween.Play, then
 * returns the STweenState it gets back. The start value is either read from the member now or
 * given by the caller. Each value type has its own region, and every region repeats the same two
 * lookups and the same two setters.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Every public method extends object, so a struct receiver is boxed on the way in. The tuple then
/// holds that box, and later writes go into the box, not into the caller's original struct
/// variable.
/// </summary>
public static class STweenFieldExtension {
    #region Float

    /// <summary>
    /// Holds one delegate built once from the method group and reused by every float field tween,
    /// so no new delegate is created on each call.
    /// </summary>
    private static readonly Action<Tuple<FieldInfo, object>, float> _changeFloatField = __changeFloatField;
    /// <summary>
    /// STween calls this with the pair built by twnFloatField and the current tweened value.
    /// SetValue boxes the float and stores it in the field of the object held in Item2. For a
    /// static field the instance argument is ignored.
    /// </summary>
    private static void __changeFloatField(Tuple<FieldInfo, object> obj, float val) {
        obj.Item1.SetValue(obj.Item2, val);
    }
    /// <summary>
    /// Property counterpart of _changeFloatField, also built once and shared by all float property
    /// tweens.
    /// </summary>
    private static readonly Action<Tuple<PropertyInfo, object>, float> _changeFloatProp = __changeFloatProp;
    /// <summary>
    /// The null third argument means a non-indexed property. If the property has no setter,
    /// SetValue throws, and this happens when the tween writes, not when it is started.
    /// </summary>
    private static void __changeFloatProp(Tuple<PropertyInfo, object> obj, float val) {
        obj.Item1.SetValue(obj.Item2, val, null);
    }

    /// <summary>
    /// This overload tweens from the member's current value. For example, with a float field alpha
    /// holding 0.2, calling twnFloatField(o, "alpha", 1f, 0.5f) runs from 0.2 to 1 over 0.5.
    /// </summary>
    public static STweenState twnFloatField(this object obj, string name, float to, float duration) {
        // GetType returns the runtime type, so public members declared on a derived class are
        // found. A null obj throws NullReferenceException here.
        var typ = obj.GetType();
        // GetField(name) matches only public fields, instance or static, and the name is
        // case-sensitive. A private or protected field is not found, and the lookup falls through
        // to properties.
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            // The cast unboxes, so the field must be declared exactly float. A double or int field
            // throws InvalidCastException here, before any tween starts.
            return STween.Play<AlvoVel.TweenAction.ActionFloatObject<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, float>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), (float)fieldInfo.GetValue(obj), to, duration, _changeFloatField
            );
        }
        // This is reached only when no public field has the name, so a field always wins over a
        // property. GetProperty throws AmbiguousMatchException if more than one public property
        // matches.
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            // The property needs a public getter for GetValue to read the start value. The null
            // argument means it has no index parameters.
            return STween.Play<AlvoVel.TweenAction.ActionFloatObject<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, float>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), (float)propertyInfo.GetValue(obj, null), to, duration, _changeFloatProp
           );
        }
        // Thrown when neither lookup succeeds. The message uses the short type name, without its
        // namespace.
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }

    /// <summary>
    /// Since the start value is given, the member is never read here. No getter is needed, and no
    /// cast of the current value can fail.
    /// </summary>
    public static STweenState twnFloatField(this object obj, string name, float from, float to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionFloatObject<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, float>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), from, to, duration, _changeFloatField
            );
        }
        // A property with only a setter works with this overload, because nothing reads it until
        // the setter delegate writes.
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionFloatObject<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, float>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), from, to, duration, _changeFloatProp
           );
        }
        // Same failure path as the first float overload: no public field or property matches.
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }

    #endregion

    #region Int

    /// <summary>
    /// Shared setter delegate for int fields, cached the same way as the float ones.
    /// </summary>
    private static readonly Action<Tuple<FieldInfo, object>, int> _changeIntField = __changeIntField;
    /// <summary>
    /// Writes the boxed int the tween produces into the field named by Item1 on the Item2 object.
    /// </summary>
    private static void __changeIntField(Tuple<FieldInfo, object> obj, int val) {
        obj.Item1.SetValue(obj.Item2, val);
    }
    /// <summary>
    /// Cached setter delegate for int properties.
    /// </summary>
    private static readonly Action<Tuple<PropertyInfo, object>, int> _changeIntProp = __changeIntProp;
    private static void __changeIntProp(Tuple<PropertyInfo, object> obj, int val) {
        obj.Item1.SetValue(obj.Item2, val, null);
    }

    /// <summary>
    /// For example, with a field score holding 40, calling twnIntField(o, "score", 100, 2f) tweens
    /// from 40 to 100 over two seconds.
    /// </summary>
    public static STweenState twnIntField(this object obj, string name, int to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            // Unboxing needs the member to be declared int. A float or long member throws
            // InvalidCastException.
            return STween.Play<AlvoVel.TweenAction.ActionIntObject<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, int>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), (int)fieldInfo.GetValue(obj), to, duration, _changeIntField
            );
        }
        // Fallback to a public property of the same name, checked only after the field lookup
        // fails.
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            // The getter is called once here, only to get the start value.
            return STween.Play<AlvoVel.TweenAction.ActionIntObject<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, int>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), (int)propertyInfo.GetValue(obj, null), to, duration, _changeIntProp
           );
        }
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }

    /// <summary>
    /// The given start value is used without reading the member, so the member's current int does
    /// not matter.
    /// </summary>
    public static STweenState twnIntField(this object obj, string name, int from, int to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionIntObject<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, int>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), from, to, duration, _changeIntField
            );
        }
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            // The property path hands the int property setter to STween.
            return STween.Play<AlvoVel.TweenAction.ActionIntObject<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, int>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), from, to, duration, _changeIntProp
           );
        }
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }
    #endregion

    #region Vector2

    /// <summary>
    /// Cached setter delegate for Vector2 fields. Vector2 is a struct, so each write boxes a new
    /// copy into the field.
    /// </summary>
    private static readonly Action<Tuple<FieldInfo, object>, Vector2> _changeVector2Field = __changeVector2Field;
    private static void __changeVector2Field(Tuple<FieldInfo, object> obj, Vector2 val) {
        obj.Item1.SetValue(obj.Item2, val);
    }
    /// <summary>
    /// Cached setter delegate for Vector2 properties.
    /// </summary>
    private static readonly Action<Tuple<PropertyInfo, object>, Vector2> _changeVector2Prop = __changeVector2Prop;
    private static void __changeVector2Prop(Tuple<PropertyInfo, object> obj, Vector2 val) {
        obj.Item1.SetValue(obj.Item2, val, null);
    }

    /// <summary>
    /// The start value is the member's current Vector2, read once when the tween starts.
    /// </summary>
    public static STweenState twnVector2Field(this object obj, string name, Vector2 to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            // Unboxing to Vector2 works only for a member declared Vector2. A Vector3 member
            // throws, even though the two types convert implicitly in normal code.
            return STween.Play<AlvoVel.TweenAction.ActionVector2Object<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, Vector2>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), (Vector2)fieldInfo.GetValue(obj), to, duration, _changeVector2Field
            );
        }
        // Public properties are searched only when no public field has this name.
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionVector2Object<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, Vector2>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), (Vector2)propertyInfo.GetValue(obj, null), to, duration, _changeVector2Prop
           );
        }
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }

    /// <summary>
    /// Explicit from and to Vector2 values, so the member is only written, never read.
    /// </summary>
    public static STweenState twnVector2Field(this object obj, string name, Vector2 from, Vector2 to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionVector2Object<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, Vector2>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), from, to, duration, _changeVector2Field
            );
        }
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionVector2Object<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, Vector2>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), from, to, duration, _changeVector2Prop
           );
        }
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }

    #endregion

    #region Vector3

    /// <summary>
    /// Cached setter delegate for Vector3 fields.
    /// </summary>
    private static readonly Action<Tuple<FieldInfo, object>, Vector3> _changeVector3Field = __changeVector3Field;
    private static void __changeVector3Field(Tuple<FieldInfo, object> obj, Vector3 val) {
        obj.Item1.SetValue(obj.Item2, val);
    }
    /// <summary>
    /// Cached setter delegate for Vector3 properties. Each call sets the property as a whole, not
    /// one component.
    /// </summary>
    private static readonly Action<Tuple<PropertyInfo, object>, Vector3> _changeVector3Prop = __changeVector3Prop;
    private static void __changeVector3Prop(Tuple<PropertyInfo, object> obj, Vector3 val) {
        obj.Item1.SetValue(obj.Item2, val, null);
    }

    /// <summary>
    /// A member such as Transform.position is a property, so it is reached through the GetProperty
    /// branch.
    /// </summary>
    public static STweenState twnVector3Field(this object obj, string name, Vector3 to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            // This reads the field's current Vector3 as the start value. The field must be
            // declared Vector3.
            return STween.Play<AlvoVel.TweenAction.ActionVector3Object<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, Vector3>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), (Vector3)fieldInfo.GetValue(obj), to, duration, _changeVector3Field
            );
        }
        // The property lookup uses the same public-only rules as the field lookup.
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionVector3Object<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, Vector3>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), (Vector3)propertyInfo.GetValue(obj, null), to, duration, _changeVector3Prop
           );
        }
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }

    /// <summary>
    /// The caller supplies the start Vector3, so no getter is needed.
    /// </summary>
    public static STweenState twnVector3Field(this object obj, string name, Vector3 from, Vector3 to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionVector3Object<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, Vector3>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), from, to, duration, _changeVector3Field
            );
        }
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionVector3Object<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, Vector3>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), from, to, duration, _changeVector3Prop
           );
        }
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }
    #endregion

    #region Vector4

    /// <summary>
    /// Cached setter delegate for Vector4 fields.
    /// </summary>
    private static readonly Action<Tuple<FieldInfo, object>, Vector4> _changeVector4Field = __changeVector4Field;
    private static void __changeVector4Field(Tuple<FieldInfo, object> obj, Vector4 val) {
        obj.Item1.SetValue(obj.Item2, val);
    }
    /// <summary>
    /// Cached setter delegate for Vector4 properties.
    /// </summary>
    private static readonly Action<Tuple<PropertyInfo, object>, Vector4> _changeVector4Prop = __changeVector4Prop;
    private static void __changeVector4Prop(Tuple<PropertyInfo, object> obj, Vector4 val) {
        obj.Item1.SetValue(obj.Item2, val, null);
    }

    /// <summary>
    /// Same steps as the Vector3 version, with Vector4 as the value type.
    /// </summary>
    public static STweenState twnVector4Field(this object obj, string name, Vector4 to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            // The cast requires a member declared Vector4. A Color or Quaternion member throws
            // InvalidCastException.
            return STween.Play<AlvoVel.TweenAction.ActionVector4Object<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, Vector4>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), (Vector4)fieldInfo.GetValue(obj), to, duration, _changeVector4Field
            );
        }
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionVector4Object<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, Vector4>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), (Vector4)propertyInfo.GetValue(obj, null), to, duration, _changeVector4Prop
           );
        }
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }

    /// <summary>
    /// Tweens between given Vector4 values without reading the member first.
    /// </summary>
    public static STweenState twnVector4Field(this object obj, string name, Vector4 from, Vector4 to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionVector4Object<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, Vector4>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), from, to, duration, _changeVector4Field
            );
        }
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionVector4Object<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, Vector4>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), from, to, duration, _changeVector4Prop
           );
        }
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }
    #endregion

    #region Quaternion

    /// <summary>
    /// Cached setter delegate for Quaternion fields.
    /// </summary>
    private static readonly Action<Tuple<FieldInfo, object>, Quaternion> _changeQuaternionField = __changeQuaternionField;
    private static void __changeQuaternionField(Tuple<FieldInfo, object> obj, Quaternion val) {
        obj.Item1.SetValue(obj.Item2, val);
    }
    /// <summary>
    /// Cached setter delegate for Quaternion properties.
    /// </summary>
    private static readonly Action<Tuple<PropertyInfo, object>, Quaternion> _changeQuaternionProp = __changeQuaternionProp;
    private static void __changeQuaternionProp(Tuple<PropertyInfo, object> obj, Quaternion val) {
        obj.Item1.SetValue(obj.Item2, val, null);
    }

    /// <summary>
    /// The start rotation comes from the member. How rotations are blended between start and end is
    /// left to STween.
    /// </summary>
    public static STweenState twnQuaternionField(this object obj, string name, Quaternion to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            // Unboxing requires a Quaternion member. A Vector3 of Euler angles throws here.
            return STween.Play<AlvoVel.TweenAction.ActionQuaternionObject<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, Quaternion>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), (Quaternion)fieldInfo.GetValue(obj), to, duration, _changeQuaternionField
            );
        }
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionQuaternionObject<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, Quaternion>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), (Quaternion)propertyInfo.GetValue(obj, null), to, duration, _changeQuaternionProp
           );
        }
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }

    /// <summary>
    /// Explicit start rotation. The member's current value is ignored.
    /// </summary>
    public static STweenState twnQuaternionField(this object obj, string name, Quaternion from, Quaternion to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionQuaternionObject<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, Quaternion>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), from, to, duration, _changeQuaternionField
            );
        }
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionQuaternionObject<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, Quaternion>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), from, to, duration, _changeQuaternionProp
           );
        }
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }

    #endregion

    #region Color

    /// <summary>
    /// Cached setter delegate for Color fields.
    /// </summary>
    private static readonly Action<Tuple<FieldInfo, object>, Color> _changeColorField = __changeColorField;
    private static void __changeColorField(Tuple<FieldInfo, object> obj, Color val) {
        obj.Item1.SetValue(obj.Item2, val);
    }
    /// <summary>
    /// Cached setter delegate for Color properties.
    /// </summary>
    private static readonly Action<Tuple<PropertyInfo, object>, Color> _changeColorProp = __changeColorProp;
    private static void __changeColorProp(Tuple<PropertyInfo, object> obj, Color val) {
        obj.Item1.SetValue(obj.Item2, val, null);
    }

    /// <summary>
    /// Reads the member's current Color as the start value. For example, tweening from a field
    /// holding white toward a given clear color.
    /// </summary>
    public static STweenState twnColorField(this object obj, string name, Color to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            // The cast needs a Color member. A Color32 member throws InvalidCastException because
            // the value is unboxed, not converted.
            return STween.Play<AlvoVel.TweenAction.ActionColorObject<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, Color>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), (Color)fieldInfo.GetValue(obj), to, duration, _changeColorField
            );
        }
        // The property branch needs both a getter, used here, and a setter, used later by
        // _changeColorProp.
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionColorObject<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, Color>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), (Color)propertyInfo.GetValue(obj, null), to, duration, _changeColorProp
           );
        }
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }

    /// <summary>
    /// Tweens between two given colors. The member only needs to be writable.
    /// </summary>
    public static STweenState twnColorField(this object obj, string name, Color from, Color to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionColorObject<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, Color>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), from, to, duration, _changeColorField
            );
        }
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionColorObject<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, Color>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), from, to, duration, _changeColorProp
           );
        }
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }

    #endregion

    #region Bounds

    /// <summary>
    /// Cached setter delegate for Bounds fields.
    /// </summary>
    private static readonly Action<Tuple<FieldInfo, object>, Bounds> _changeBoundsField = __changeBoundsField;
    private static void __changeBoundsField(Tuple<FieldInfo, object> obj, Bounds val) {
        obj.Item1.SetValue(obj.Item2, val);
    }
    /// <summary>
    /// Cached setter delegate for Bounds properties.
    /// </summary>
    private static readonly Action<Tuple<PropertyInfo, object>, Bounds> _changeBoundsProp = __changeBoundsProp;
    private static void __changeBoundsProp(Tuple<PropertyInfo, object> obj, Bounds val) {
        obj.Item1.SetValue(obj.Item2, val, null);
    }

    /// <summary>
    /// Bounds is a struct, so the current value read here is unboxed into a separate copy used as
    /// the start.
    /// </summary>
    public static STweenState twnBoundsField(this object obj, string name, Bounds to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            // The field must be declared Bounds for the unboxing cast to succeed.
            return STween.Play<AlvoVel.TweenAction.ActionBoundsObject<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, Bounds>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), (Bounds)fieldInfo.GetValue(obj), to, duration, _changeBoundsField
            );
        }
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionBoundsObject<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, Bounds>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), (Bounds)propertyInfo.GetValue(obj, null), to, duration, _changeBoundsProp
           );
        }
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }

    /// <summary>
    /// Both end points are given. Only the setter is used.
    /// </summary>
    public static STweenState twnBoundsField(this object obj, string name, Bounds from, Bounds to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionBoundsObject<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, Bounds>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), from, to, duration, _changeBoundsField
            );
        }
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionBoundsObject<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, Bounds>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), from, to, duration, _changeBoundsProp
           );
        }
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }

    #endregion

    #region Rect

    /// <summary>
    /// Cached setter delegate for Rect fields.
    /// </summary>
    private static readonly Action<Tuple<FieldInfo, object>, Rect> _changeRectField = __changeRectField;
    private static void __changeRectField(Tuple<FieldInfo, object> obj, Rect val) {
        obj.Item1.SetValue(obj.Item2, val);
    }
    /// <summary>
    /// Cached setter delegate for Rect properties.
    /// </summary>
    private static readonly Action<Tuple<PropertyInfo, object>, Rect> _changeRectProp = __changeRectProp;
    private static void __changeRectProp(Tuple<PropertyInfo, object> obj, Rect val) {
        obj.Item1.SetValue(obj.Item2, val, null);
    }

    /// <summary>
    /// Starts from the member's current Rect, which is read once here.
    /// </summary>
    public static STweenState twnRectField(this object obj, string name, Rect to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            // Unboxing needs a Rect member. Any other declared type throws InvalidCastException.
            return STween.Play<AlvoVel.TweenAction.ActionRectObject<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, Rect>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), (Rect)fieldInfo.GetValue(obj), to, duration, _changeRectField
            );
        }
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionRectObject<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, Rect>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), (Rect)propertyInfo.GetValue(obj, null), to, duration, _changeRectProp
           );
        }
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }

    /// <summary>
    /// Explicit start Rect, so the member is never read.
    /// </summary>
    public static STweenState twnRectField(this object obj, string name, Rect from, Rect to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionRectObject<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, Rect>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), from, to, duration, _changeRectField
            );
        }
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionRectObject<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, Rect>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), from, to, duration, _changeRectProp
           );
        }
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }

    #endregion

    #region RectOffset

    /// <summary>
    /// Cached setter delegate for RectOffset fields. RectOffset is a class, so the field receives a
    /// reference to whatever object the tween passes.
    /// </summary>
    private static readonly Action<Tuple<FieldInfo, object>, RectOffset> _changeRectOffsetField = __changeRectOffsetField;
    private static void __changeRectOffsetField(Tuple<FieldInfo, object> obj, RectOffset val) {
        obj.Item1.SetValue(obj.Item2, val);
    }
    /// <summary>
    /// Cached setter delegate for RectOffset properties.
    /// </summary>
    private static readonly Action<Tuple<PropertyInfo, object>, RectOffset> _changeRectOffsetProp = __changeRectOffsetProp;
    private static void __changeRectOffsetProp(Tuple<PropertyInfo, object> obj, RectOffset val) {
        obj.Item1.SetValue(obj.Item2, val, null);
    }

    /// <summary>
    /// The start value is the object the member returns now. This method passes that reference
    /// along without cloning it.
    /// </summary>
    public static STweenState twnRectOffsetField(this object obj, string name, RectOffset to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            // A null field value casts to a null RectOffset without error, so a null start is
            // passed on to STween.
            return STween.Play<AlvoVel.TweenAction.ActionRectOffsetObject<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, RectOffset>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), (RectOffset)fieldInfo.GetValue(obj), to, duration, _changeRectOffsetField
            );
        }
        // The property is used only when no public field named name exists.
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionRectOffsetObject<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, RectOffset>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), (RectOffset)propertyInfo.GetValue(obj, null), to, duration, _changeRectOffsetProp
           );
        }
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }

    /// <summary>
    /// Both RectOffset values come from the caller, and the member is only written.
    /// </summary>
    public static STweenState twnRectOffsetField(this object obj, string name, RectOffset from, RectOffset to, float duration) {
        var typ = obj.GetType();
        var fieldInfo = typ.GetField(name);
        if (fieldInfo != null) {
            return STween.Play<AlvoVel.TweenAction.ActionRectOffsetObject<Tuple<FieldInfo, object>>, Tuple<FieldInfo, object>, RectOffset>(
                new Tuple<FieldInfo, object>(fieldInfo, obj), from, to, duration, _changeRectOffsetField
            );
        }
        var propertyInfo = typ.GetProperty(name);
        if (propertyInfo != null) {
            // The property setter is used for every write this tween makes.
            return STween.Play<AlvoVel.TweenAction.ActionRectOffsetObject<Tuple<PropertyInfo, object>>, Tuple<PropertyInfo, object>, RectOffset>(
               new Tuple<PropertyInfo, object>(propertyInfo, obj), from, to, duration, _changeRectOffsetProp
           );
        }
        // Thrown when the runtime type has no public field or property with this name.
        throw new EntryPointNotFoundException(typ.Name + " is not contains '" + name + "'");
    }

    #endregion
}
