using System;
using System.Linq;
using System.Threading.Tasks;
using At2MeshDllWrapper;
using At2MeshDllWrapper.Editing;
using at2.DotNet;
using Prism.Events;
using Ralvirix.EasyModel.Models;
using Ralvirix.EasyModel.Models.GeometryOperations;
using Ralvirix.Environment.Events;
using Ralvirix.Models;

namespace Ralvirix.EasyModel.Services
{
	/// <summary>
	/// Which orders are edited (one process each) and which one is active. Stopping a process, also on its
	/// own request (Save), saves its order.
	/// </summary>
	public class UserFocusService : IUserFocusService
	{
		protected IUserService _UserService;
		protected ISerializationService _SerializationService;
		protected IEventAggregator _EventAggregator;

		public UserFocusService(IUserService userService, ISerializationService serializationService, IEventAggregator eventAggregator)
		{
			_UserService = userService;
			_SerializationService = serializationService;
			_EventAggregator = eventAggregator;

			eventAggregator.GetEvent<ObliterateConfidentialData>().Subscribe(OnObliterateConfidentialData);
			eventAggregator.GetEvent<TryStartPrintCreationOnCurrent>().Subscribe(OnTryStartPrintCreationOnCurrent);
			// The active order follows the active process, however it is chosen, before the views hear of it.
			OrderEditingInfo.ActiveProcessWillChange += (pOld, pNew) => OrderEditingInfo.ActiveOrder = pNew?.Order;
		}

		public OrderEditing OrderEditingInfo { get; } = new OrderEditing();

		public OrderEditProcess OrderToProcess(OrderBase p)
		{
			return OrderEditingInfo.Processes.FirstOrDefault(pProcess => pProcess.Order == p);
		}

		public void SelectOrder(OrderBase p)
		{
			OrderEditingInfo.ActiveOrder = p;
		}

		public void EditOrder(OrderBase p)
		{
			var tProcess = OrderToProcess(p);
			if (tProcess == null)
			{
				tProcess = new OrderEditProcess(p);
				tProcess.StopRequest += StopOrderEditProcess;
				OrderEditingInfo.Processes.Add(tProcess);
			}
			// Also when its process is already the active one.
			OrderEditingInfo.ActiveOrder = p;
			OrderEditingInfo.ActiveProcess = tProcess;
		}

		/// <summary>
		/// An active process hands over to its neighbour. A process that is not running (or null) is ignored.
		/// </summary>
		public void StopOrderEditProcess(OrderEditProcess p)
		{
			var tProcesses = OrderEditingInfo.Processes;
			int tIndex = tProcesses.IndexOf(p);
			if (tIndex < 0) return;

			p.StopRequest -= StopOrderEditProcess;
			if (OrderEditingInfo.ActiveProcess == p)
			{
				OrderEditingInfo.ActiveProcess = tProcesses.Count > 1 ? tProcesses[tIndex > 0 ? tIndex - 1 : 1] : null;
			}
			tProcesses.Remove(p);

			p.Order.IsDirty = true;
			if (_UserService.AuthenticationInfo.IsAuthenticated)
				_SerializationService.CreateSnapshot(UserService.SnapshotPath(_UserService));
		}

		protected virtual void OnObliterateConfidentialData()
		{
			OrderEditingInfo.ActiveOrder = null;
			OrderEditingInfo.ActiveProcess = null;
			foreach (var tProcess in OrderEditingInfo.Processes)
			{
				tProcess.StopRequest -= StopOrderEditProcess;
			}
			OrderEditingInfo.Processes.Clear();
		}

		/// <summary>
		/// Builds the print of the active process's order in the background, behind the window's blocking
		/// indication: the bases of all bones first (the pins measure them), then each bone's print. Then the
		/// process shows the print creation stage; a failure is reported and leaves the stage, without geometries.
		/// </summary>
		protected async void OnTryStartPrintCreationOnCurrent()
		{
			var tProcess = OrderEditingInfo.ActiveProcess;
			var tProgress = new Progress(p => _EventAggregator.GetEvent<BlockingOperation>().Publish(p));
			try
			{
				var tOrder = tProcess?.Order as OrderPrintCreatable;
				ExceptionErrorHandling.Require(tOrder, nameof(OrderPrintCreatable));
				await Task.Run(() =>
				{
					using (var tReporter = new ProgressReporter<ProgressUpdateValue_Text>(tProgress, new ProgressUpdateValue_Text("Druckdaten erstellen")) { Steps = 2 * tOrder.EditJaw.Bones.Count })
					{
						tProcess.HasGeometries = true;
						foreach (JawBone tBone in tOrder.EditJaw.Bones)
						{
							PartPreparations.Base(tBone, tOrder);
							tReporter.StepDone(null);
						}
						foreach (JawBone tBone in tOrder.EditJaw.Bones)
						{
							if (tBone.Base != null)
								tBone.BaseAnalogueDifference = new PhysicalGeometry(CombinePrint(tBone, tOrder));
							tReporter.StepDone(null);
						}
					}
				});
				tProcess.Stage = OrderEditProcess.STAGE_PRINT_CREATION;
			}
			catch (Exception ex)
			{
				ex.DealMessageError();
				// Drops what was built, so that no part of a print is sent.
				if (tProcess != null)
					tProcess.HasGeometries = false;
			}
		}

		/// <summary>
		/// A copy of the bone's base with the attachments' first phase, the bone's modifiers, the gingiva cuts and
		/// the attachments' second phase, in this order; a failing combination is a CombineImpossibleException.
		/// </summary>
		protected static MeshHandle CombinePrint(JawBone pBone, OrderPrintCreatable pOrder)
		{
			var tModifiers = pOrder.EditJaw.ToothSpotModifier.Where(p => p.JawBoneTypeId == pBone.JawBoneTypeId).ToArray();
			foreach (RemovableBase tRemovable in tModifiers.OfType<RemovableBase>())
				PartPreparations.Removable(tRemovable, pOrder);
			// Pins and holders serve both bones, each time the one being built.
			foreach (Attachment_ArticulatorPins tPins in pOrder.Attachments.OfType<Attachment_ArticulatorPins>())
				tPins.JawBoneTypeId = pBone.JawBoneTypeId;
			// Building an attachment places it (the engraving picks its bone then).
			var tAttachments = pOrder.Attachments.Where(p => p.Physical != null && p.JawBoneTypeId == pBone.JawBoneTypeId).ToArray();

			MeshHandle tResult = Copy.CopyTriangleMesh(pBone.Base.At2Mesh);
			try
			{
				foreach (AttachmentBase tAttachment in tAttachments)
					tAttachment.AttachPre(ref tResult);
				foreach (ToothSpotModifierBase tModifier in tModifiers)
					tModifier.CombineWith(ref tResult, pBone, pOrder);
				foreach (GingivaCut tCut in pOrder.GingivaCuts)
					tCut.CombineWith(ref tResult, pBone, pOrder, tModifiers);
				foreach (AttachmentBase tAttachment in tAttachments)
					tAttachment.AttachPost(ref tResult);
			}
			catch (Exception)
			{
				throw new CombineImpossibleException();
			}
			return tResult;
		}
	}
}
