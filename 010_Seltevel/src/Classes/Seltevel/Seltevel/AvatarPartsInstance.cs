/*
 * Describes one avatar part whose deserialized fields are a class id, skin and root flags, a hair
 * id, a category and two flag sets. The part does not instantiate its own Unity object; its Model
 * is assigned elsewhere, and callers await Load, which polls until that assignment happens.
 * GetInfos exposes every deserialized field as a name and string pair for inspection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AlvoVel;
using UnityEngine;
using UniRx;
using UnityObject = UnityEngine.Object;
using MIDERIX;

namespace Seltevel
{
    public class AvatarPartsInstance : ModelItemInstance, MIDERIX.IPartsEntity
    {
        private const string TAG = nameof(AvatarPartsInstance);

        public string ClassId { get; set; }
        public bool IsSkin { get; set; }
        public bool CanRoot { get; set; }
        public int HairId { get; set; }
        public ECategoryType Category { get; set; }
        public EPartsFlag PartsFlags { get; set; }
        public EBodyFlag BodyFlags { get; set; }

        public override bool IsInstantiateUnityObject => false;

        public GameObject Model
        {
            // Yields null both when nothing is loaded and when the stored object is not a
            // GameObject.
            get => UnityObject.Value as GameObject;
            set => UnityObject.Value = value;
        }

        public override void OnDeserialize(BinaryReader s)
        {
            base.OnDeserialize(s);
        }

        public override void OnDeserializeInternal(BinaryReader s)
        {
            base.OnDeserializeInternal(s);
            // The stream order is a string, two booleans, one byte and then three 32-bit integers,
            // so HairId ranges from 0 to 255.
            ClassId = s.ReadString();
            IsSkin = s.ReadBoolean();
            CanRoot = s.ReadBoolean();
            HairId = s.ReadByte();
            // The enums are cast directly, so integers with no named member are kept as they are.
            Category = (ECategoryType)s.ReadInt32();
            BodyFlags = (EBodyFlag)s.ReadInt32();
            PartsFlags = (EPartsFlag)s.ReadInt32();
        }

        public override List<KeyValuePair<string, object>> GetInfos()
        {
            var r = new List<KeyValuePair<string, object>>(base.GetInfos())
            {
                new KeyValuePair<string, object>(nameof(ClassId), Convert.ToString(ClassId)),
                new KeyValuePair<string, object>(nameof(IsSkin), Convert.ToString(IsSkin)),
                new KeyValuePair<string, object>(nameof(CanRoot), Convert.ToString(CanRoot)),
                new KeyValuePair<string, object>(nameof(HairId), Convert.ToString(HairId)),
                new KeyValuePair<string, object>(nameof(Category), Convert.ToString(Category)),
                new KeyValuePair<string, object>(nameof(BodyFlags), Convert.ToString(BodyFlags)),
                new KeyValuePair<string, object>(nameof(PartsFlags), Convert.ToString(PartsFlags)),
            };
            return r;
        }

        public async Task<GameObject> Load(RequestCompletion comp)
        {
            // comp is optional; when given, it is started before waiting and marked successful
            // only once the model exists.
            comp?.Start();
            // Checks every 10 ms and has no timeout or cancellation, so the task stays pending for
            // as long as Model is null.
            while (Model == null) { await Task.Delay(10); }
            comp?.Success();
            return Model;
        }
    }
}
