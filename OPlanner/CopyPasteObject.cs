namespace OPlanner
{
	// An object copied to the clipboard of the editor, with the list it was copied from
	public class CopyPasteObject
	{
		/// <summary>
		/// Set only in the constructor, so the kind of source list always stays with the copied
		/// object.
		/// </summary>
		CopyParentType copyParentType;
		OBaseObject copiedObject;

		public CopyPasteObject(CopyParentType copyParentType, OBaseObject copiedObject)
		{
			this.copyParentType = copyParentType;
			this.copiedObject = copiedObject;
		}

		public CopyParentType CopyParentType
		{
			get { return copyParentType; }
		}

		public OBaseObject CopiedObject
		{
			get { return copiedObject; }
		}
	}
}
