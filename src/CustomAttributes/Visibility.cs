namespace CustomAttributes
{
    /// <summary>
    /// Whether a FieldMetaData field is shown in the settings GUI: always, only in debug mode, or
    /// never.
    /// </summary>
    public enum Visibility
    {
        Visible,
        DebugOnly,
        Off
    }
}
