/*
 * Attachment kind carrying a prepared mesh; each instance it creates gets that mesh as its
 * geometry and uses VariantId as its jaw bone id.
 */
namespace Ralvirix.EasyModel.Models
{
    public class AttachmentType_Plate0 : AttachmentTypeBase
    {
        public PhysicalGeometry Mesh { get; set; }


        public override AttachmentBase Instantiate() => new Attachment_Plate0()
        {
            Physical = Mesh,
            JawBoneTypeId = VariantId
        };

        public AttachmentType_Plate0(string name, int variantId, string proposedPersistentAdress) : base(name, variantId, proposedPersistentAdress)
        {
        }
    }
}
