namespace LanriRo
{
    /// <summary>
    /// 墨水与画布的混合方式; Pigment (0) is the default of the pigment pens, which never set it.
    /// </summary>
    public enum BlendType
    {
        Pigment = 0,
        HardDraw,
        SoftErase,
        HardErase
    }
}
