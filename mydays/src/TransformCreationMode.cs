/*
 * Bit flags combined with bitwise OR, where the preset values are sums of the single-bit members.
 */
namespace mydays {
    using System;
    [System.FlagsAttribute()]
    public enum TransformCreationMode {
        
        None = 0,
        
        Create = 1,
        
        AddToGroup = 2,
        
        CombineIntoGroup = 4,
        
        IgnoreIdentityMatrix = 8,
        
        /// <summary>
        /// 11 is Create (1) + AddToGroup (2) + IgnoreIdentityMatrix (8); Default has the same
        /// value.
        /// </summary>
        CreateOrAddAndIgnoreMatrix = 11,
        
        Default = 11,
    }
}
