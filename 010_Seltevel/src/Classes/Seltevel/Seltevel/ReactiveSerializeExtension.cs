/*
 * Each method reads one value with the matching out-form SerializeX overload and then assigns it
 * to the property's Value, so the property's subscribers hear of it as with any assignment.
 */
using System;
using System.IO;
using UniRx;
using UnityEngine;

/// <summary>Reads a value straight into a reactive property, in the same encoding as BinaryStreamExtension's out forms.</summary>
public static class ReactiveSerializeExtension
{
    /// <summary>
    /// The value is read in full before assignment, so a read that throws leaves the property
    /// unchanged.
    /// </summary>
    public static void SerializeInt32(this BinaryReader self, ReactiveProperty<int> v) { self.SerializeInt32(out int value); v.Value = value; }
    public static void SerializeFloat(this BinaryReader self, ReactiveProperty<float> v) { self.SerializeFloat(out float value); v.Value = value; }
    public static void SerializeBool(this BinaryReader self, ReactiveProperty<bool> v) { self.SerializeBool(out bool value); v.Value = value; }
    public static void SerializeString(this BinaryReader self, ReactiveProperty<string> v) { self.SerializeString(out string value); v.Value = value; }
    public static void SerializeVector3Int(this BinaryReader self, ReactiveProperty<Vector3Int> v) { self.SerializeVector3Int(out Vector3Int value); v.Value = value; }
    /// <summary>
    /// T must be an enum; its encoding is whatever the generic SerializeUInt8 out overload uses.
    /// </summary>
    public static void SerializeUInt8<T>(this BinaryReader self, ReactiveProperty<T> v) where T : Enum { self.SerializeUInt8(out T value); v.Value = value; }
}
