namespace TassList
{
    /// <summary>
    /// The Parser.kLineType* flags of Line.classificationFlags, named by what they tell of a line
    /// </summary>
    public enum ClassificationFlags
    {
        DeclaresFile = Parser.kLineTypeFileDeclare,
        HasMonitor = Parser.kLineTypeCode,      // code lines carry the monitor hex
        HasMemory = Parser.kLineTypeData,       // data lines carry memory bytes
    }
}
