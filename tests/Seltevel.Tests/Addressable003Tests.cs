/*
 * Checks that AddressablesJsonSupporter lets LitJson read a JSON string straight into each
 * AssetReference field as its AssetGUID, and write the field back as that string, for a GUID, a
 * path and a blank.
 */
using LitJson;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Seltevel.Tests
{
    /// <summary>003: AssetReference fields read from and written to JSON through LitJson once AddressablesJsonSupporter is initialized.</summary>
    public class Addressable003Tests
    {
        public class Refs
        {
            public AssetReferenceGameObject prefab;
            public AssetReferenceTexture texture;
            public AssetReferenceTexture2D texture2D;
        }

        [Fact]
        public void GuidPathAndBlank_ReadIntoAssetReferences_AndTheGuidIsWrittenBack()
        {
            AddressablesJsonSupporter.Init();
            var json = "{\"prefab\":\"0d2c5f8e1b7a4c3d9e6f\",\"texture\":\"Avatars/Basic/skin\",\"texture2D\":\" \"}";
            var refs = JsonMapper.ToObject<Refs>(new JsonDataReader(JsonMapper.ToObject(json)));
            Assert.Equal("0d2c5f8e1b7a4c3d9e6f", refs.prefab.AssetGUID);
            Assert.Equal("Avatars/Basic/skin", refs.texture.AssetGUID);
            // A value of a single space comes back as an empty GUID, so the JSON written next
            // holds "" where the input held " ".
            Assert.Equal("", refs.texture2D.AssetGUID);
            Assert.Equal("{\"prefab\":\"0d2c5f8e1b7a4c3d9e6f\",\"texture\":\"Avatars/Basic/skin\",\"texture2D\":\"\"}", JsonMapper.ToJson(refs));
        }
    }
}
