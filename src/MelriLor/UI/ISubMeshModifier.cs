namespace MelriLor.UI
{
    /// <summary>
    /// A component beside a SmartText that edits the inline-image submeshes before they are filled,
    /// the way an IMeshModifier edits the text mesh.
    /// </summary>
    public interface ISubMeshModifier
    {
        void ModifySubMesh(SubmeshVertexHelper vh);
    }
}
