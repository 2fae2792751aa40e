namespace OntologyTool.Model
{
    /// <summary>
    /// NotInicialized matches concepts through their own generic relations, fetched per concept.
    /// Relations matches them through the library-wide generic relations.
    /// </summary>
    public enum GenericRelationsType
    {
        NotInicialized,
        Relations
    }
}
