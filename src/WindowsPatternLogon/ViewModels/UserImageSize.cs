namespace WindowsPatternLogon.ViewModels
{
    /// <summary>
    /// Target image size of user image.
    /// </summary>
    public enum UserImageSize
    {
        /// <summary>
        /// SIZE_MAX equals the number of sizes, eight, so new sizes go before it.
        /// </summary>
        Image448, Image240, Image200, Image192,
        Image96, Image48, Image40, Image32,
        // 숫자세기용
        SIZE_MAX
    };
}
