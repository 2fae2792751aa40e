namespace OntologyTool.Model
{
    /// <summary>
    /// How a concept fits the right side of an item: not at all, through a generic rule, or
    /// through a right vertex at the concept's level.
    /// </summary>
    public enum RightVertexMatchType
    {
        NoMatches,
        GenericRules,
        RightVertex
    }
}
