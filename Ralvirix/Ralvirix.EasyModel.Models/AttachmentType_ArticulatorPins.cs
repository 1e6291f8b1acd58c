/*
 * Maps VariantId to a new attachment: 0 gives single pins, 1 double pins and 2 a bar. Any other id
 * yields null, so the caller gets no attachment.
 */
namespace Ralvirix.EasyModel.Models
{
    public class AttachmentType_ArticulatorPins : AttachmentTypeBase
    {
        public override AttachmentBase Instantiate()
        {
            switch (VariantId)
            {
                case 0: return new Attachment_ArticulatorPins_Single();
                case 1: return new Attachment_ArticulatorPins_Double();
                case 2: return new Attachment_Bar();
                default: return default;
            }
        }

        public AttachmentType_ArticulatorPins(string name, int variantId, string proposedPersistentAdress) : base(name, variantId, proposedPersistentAdress)
        {
        }
    }
}
