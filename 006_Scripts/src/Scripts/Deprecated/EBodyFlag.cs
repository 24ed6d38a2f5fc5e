/*
 * Bit mask of body regions, one bit each from bit 0 to 18, with named unions per area so masks can
 * be tested with bitwise AND.
 */
namespace MIDERIX
{
    [System.Flags]
    public enum EBodyFlag
    {
        None        = 0,

        Pelvis      = 1 << 0,
        Waist       = 1 << 1,
        Chest       = 1 << 2,

        Neck        = 1 << 3,
        Head        = 1 << 4,
        Face        = 1 << 5,
        Hair        = 1 << 6,
        Eyes        = 1 << 7,
        Ears        = 1 << 8,
        Mouth       = 1 << 9,

        Shoulder    = 1 << 10,
        UpperArm    = 1 << 11,
        Elbow       = 1 << 12,
        Forearm     = 1 << 13,
        Hand        = 1 << 14,

        Thigh       = 1 << 15,
        Knee        = 1 << 16,
        Shin        = 1 << 17,
        Foot        = 1 << 18,

        BodySet     = Pelvis | Waist | Chest,
        HeadSet     = Neck | Head | Face | Hair | Eyes | Ears | Mouth,
        ArmSet      = Shoulder | UpperArm | Elbow | Forearm | Hand,
        LegSet      = Thigh | Knee | Shin | Foot,

        
        /// <summary>
        /// ~0 sets every bit, including ones no region uses, so any mask ANDed with All is
        /// unchanged.
        /// </summary>
        All         = ~0
    }
}
