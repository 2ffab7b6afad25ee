using System;

namespace TrueSuite.Data
{
    public enum ShortcutKind : uint
    {
        //Installer Category Kind
        Personal = 0x00,
        Games = 0x01,
        NewsMedia = 0x02,
        Finance = 0x03,
        ServiceProvider = 0x04,
        Shopping = 0x05,
        Social = 0x06,
        VeriSignVIP = 0x07,
        // New Category Kind 
        Application = 0x64,
        // Action Kind
        Action = 0x3e8,
        Folder = 0x3e9,
        // Not yet known: the kind a shortcut has before its stored kind is read
        Default = 0xFFFFFFFF
    }
}
