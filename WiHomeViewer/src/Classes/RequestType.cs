namespace WiHomeViewer.Classes {
    /// <summary>
    /// The kind of page a <see cref="NavigationRequest"/> asks for.
    /// </summary>
    public enum RequestType {
        Unknown,

        /// <summary>
        /// The mobile panel served by a controller board.
        /// </summary>
        MobilePanel,

        /// <summary>
        /// A help page of the program.
        /// </summary>
        Help
    }
}
