/*
 * Defines finger enrollment states and one bit per finger: the left hand uses 0x1 through 0x10 and
 * the right hand 0x20 through 0x200. FINGER_ALL_FINGERS is therefore 0x3FF, and fingers combine
 * with bitwise OR.
 */
namespace TrueSuite.Util
{
    public enum FingerStatus
    {
        FingerUnenrolled,
        FingerEnrolling,
        FingerEnrolled,
        FingerDeleting,
    }

    public enum FingerType : uint
    {
        Invalid = 0x0,
        RightThumb = 0x20,
        RightIndex = 0x40,
        RightMiddle = 0x80,
        RightRing = 0x100,
        RightPinky = 0x200,
        LeftThumb = 0x1,
        LeftIndex = 0x2,
        LeftMiddle = 0x4,
        LeftRing = 0x8,
        LeftPinky = 0x10,
        FINGER_ALL_FINGERS = (RightThumb | RightIndex | RightMiddle | RightRing | RightPinky | LeftThumb | LeftIndex | LeftMiddle | LeftRing | LeftPinky),
    }
}
