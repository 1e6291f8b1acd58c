/*
 * Attachment kind that always creates a new engraving attachment; VariantId is only stored in the
 * base type.
 */
using at2.DotNet;
using Ralvirix.EasyModel.Models.Operations;
using Ralvirix.Environment.Models;

namespace Ralvirix.EasyModel.Models
{
    public class AttachmentType_Engraving : AttachmentTypeBase
    {
        public override AttachmentBase Instantiate() => new Attachment_Engraving();

        public AttachmentType_Engraving(string name, int variantId, string proposedPersistentAdress) : base(name, variantId, proposedPersistentAdress)
        {
        }
    }
}
