namespace Talreren.App.Core.Model
{
    /// <summary>
    /// The type attribute of a Formular, parsed ignoring case.
    /// </summary>
    public enum MetaFormType
    {
        None,
        Creation,
        Edition,
        Deletion
    }
}
