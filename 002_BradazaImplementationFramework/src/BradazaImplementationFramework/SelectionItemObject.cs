namespace BradazaImplementationFramework
{
    /// <summary>
    /// One selected item of the item browser: the same three values as an undo entry, so a selection
    /// is the undo entry itself (UndoRedoControl.AddToUndoList takes it as made).
    /// </summary>
    public class SelectionItemObject : UndoRedoControl.UndoRedoObject
    {
        public BradazaImplementationEnums.Categories CategoryType { get { return CatType; } set { CatType = value; } }
        public BradazaImplementationEnums.SubCategories SubCategory { get { return SubCatType; } set { SubCatType = value; } }

        public SelectionItemObject(string id, BradazaImplementationEnums.Categories categoryType, BradazaImplementationEnums.SubCategories subCategory)
            : base(id, categoryType, subCategory)
        {
        }
    }
}
