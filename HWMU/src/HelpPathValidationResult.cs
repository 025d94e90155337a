namespace HWMU {
    /// <summary>
    /// Outcome of checking a help page path: not checked, found, folder missing, or file missing.
    /// </summary>
    public enum HelpPathValidationResult {
        None,
        Ok,
        MissingDir,
        MissigFile
    }
}
