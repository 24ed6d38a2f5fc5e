/*
 * Extends the item's nested data with a list of textures. Each texture is a TextureInstance child
 * keyed by id; its target names the part to retexture and its source becomes its AssetPath.
 */
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using UnityEngine;
using UniRx;
using AlvoVel;
using Seltevel.NetPack;
using System.IO;
using LoadingProcess;

namespace Seltevel
{
    public class ModelItemInstance : ItemInstance
    {
        private const string TAG = "ModelItemInstance";
        public class TexturePair
        {
            public int id;
            public string target;
            public string src;
            public Texture2D texture;
        }

        public PList<TexturePair> textures;

        public ModelItemInstance()
        {
        }

        public override void OnDeserialize(System.IO.BinaryReader s)
        {
            base.OnDeserialize(s);
        }
        /// <summary>
        /// After the base asset path, reads a one-byte count, then per texture an Int32 id and two
        /// strings. An existing TextureInstance child with that id is reused, otherwise a new one
        /// is attached, and a change of its AssetPath starts its load. Children whose ids are
        /// absent from the stream stay attached.
        /// </summary>
        public override void OnDeserializeInternal(System.IO.BinaryReader s)
        {
            base.OnDeserializeInternal(s);
            s.SerializeUInt8(out byte count);
            for (int i = 0; i < count; ++i)
            {
                s.SerializeInt32(out int texId);
                s.SerializeString(out string target);
                s.SerializeString(out string src);

                TextureInstance tex = FindTextureById(texId);
                if (tex == null) AddChild(tex = new TextureInstance());
                tex.Id = texId;
                tex.Target.Value = target;
                tex.AssetPath.Value = src;
            }
        }
        private TextureInstance FindTextureById(int id)
        {
            if (Children != null)
                foreach (var child in Children)
                {
                    if (child is TextureInstance t &&
                       child.Id == id)
                        return t;
                }
            return null;
        }
    }
}
