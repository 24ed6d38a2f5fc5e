namespace Seltevel.NetPack
{
    /// <summary>The first byte of every packet's payload: what the packet is.</summary>
    public enum Opcodes : byte
    {
        ACTION,
        DISCONNECT,
        MESSAGE,
        C_VERSION,
        S_VERSION_INFO,
        S_ROOM_INFO,
        S_PLAYER_INFO,
        S_MAP_INFO,
        S_ITEM_INFO,
        S_ITEM_TRANSFORM,
        S_ITEM_MOVE,
        S_ITEM_DELETE,
        C_ITEM_DROP,
        C_ITEM_PICK,
        C_ITEM_MOVE,
        C_ITEM_CHANGE_TEXTURE,
    }

    /// <summary>The kind of an ACTION packet.</summary>
    public enum EActionRequestType : byte
    {
        Default,
    }
}
