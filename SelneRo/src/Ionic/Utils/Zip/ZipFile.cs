namespace Ionic.Utils.Zip
{ 
    /// <summary>
    /// Handles progress notifications while saving.
    /// </summary>
    public delegate void SaveProgressEventHandler(object sender, SaveProgressEventArgs e);

    /// <summary>
    /// Handles the start of a save.
    /// </summary>
    public delegate void SaveStartedEventHandler(object sender, SaveEventArgs e);

    /// <summary>
    /// Handles the completion of a save.
    /// </summary>
    public delegate void SaveCompletedEventHandler(object sender, SaveEventArgs e);

    /// <summary>
    /// An enum that tells the library which algorithm to use when encrypting 
    /// entries in the zip file.
    /// </summary>
    public enum EncryptionAlgorithm
    {
        /// <summary>
        /// No encryption at all.
        /// </summary>
        None = 0,

        /// <summary>
        /// Traditional encryption. 
        /// This is not recommended.
        /// </summary>
        PkzipWeak,
    }

    enum EntrySource
    {
        None= 0,
        Filesystem,
        Zipfile,
    }

    enum AddOrUpdateAction
    {
        AddOnly = 0,
        AddOrUpdate,
    }
}
