/*
 * Named, addressable description of an attachment kind that creates a fresh attachment through
 * Instantiate. VariantId picks the concrete variant, and Default is the articulator-pin type with
 * variant 0.
 */
using Ralvirix.Environment.Models;
using at2.DotNet;

namespace Ralvirix.EasyModel.Models
{
    public abstract class AttachmentTypeBase : NamedBase, IProposesPersistentAdress
    {
        public abstract AttachmentBase Instantiate();

        public static readonly AttachmentTypeBase Default = new AttachmentType_ArticulatorPins("Halterung ein Stift", 0, "artpinssingle");

        public AttachmentTypeBase(string name, int variantId, string proposedPersistentAdress)
        {
            Name = name;
            VariantId = variantId;
            ProposedPersistentAdress = proposedPersistentAdress;
        }

        public string ProposedPersistentAdress { get; }
        public int VariantId { get; }
    }
}
