/*
 * Exposes a mesh auto-repair operation to native callers. AutoRepairMesh reads a serialized mesh
 * from a buffer the caller owns and can validate it. It converts the mesh to DMesh3 and runs
 * MeshAutoRepair with options clamped to fixed ranges. It then serializes the repaired mesh and
 * hands the bytes back through a callback while they are pinned. Outcomes are reported as
 * EMeshOpReturnCodes values cast to Int32.
 */
using System;
using System.Runtime.InteropServices;
using g3;
using gb;
using gs;

namespace GSToolCore
{
    /// <summary>
    /// Mesh operators implemented in C# & .NET, callable from native code
    /// </summary>
	public static class GSMeshOps
	{
        public enum EMeshOpReturnCodes : Int32
        {
            Ok = 0,
            InvalidInputMesh = 1,
            InputMeshTooLarge = 100,
        }



        /// <summary>
        /// Holds the pointer and byte count of a serialized mesh. Sequential layout with 4-byte
        /// packing fixes the field offsets seen by native code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct PackedMesh
        {
            public IntPtr Buffer;
            public Int64 TotalBytes;
        }

        /// <summary>
        /// These values are not read here, only passed unchanged to ReturnMeshCallback.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CallbackParams
        {
            public IntPtr PointerA;
            public IntPtr PointerB;
            public IntPtr PointerC;
            public Int64 ValueA;
            public Int64 ValueB;
            public Int64 ValueC;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Auto, SetLastError = true)]
        public delegate void ReadMeshCallbackFunc(PackedMesh Mesh, CallbackParams CallerParams);

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct AutoRepairOptions
		{
            public int bValidateInputMesh;
            public double RepairTolerance;
            public double MinEdgeLengthTol;
			public int ErosionIterations;
			public int RemoveMode;

			/// <summary>
			/// These defaults are used whenever AutoRepairMesh receives a null Options pointer.
			/// </summary>
			public AutoRepairOptions()
			{
				bValidateInputMesh = 1;
				RepairTolerance = 1e-6f;
				MinEdgeLengthTol = 1e-4;
				ErosionIterations = 5;
				RemoveMode = 0;
			}
		}

		public unsafe delegate Int32 AutoRepairMesh_defn(
			PackedMesh MeshIn,
			ReadMeshCallbackFunc ReturnMeshCallback, 
			CallbackParams CallerParams,
			AutoRepairOptions* Options,
			int* CancelPointer);


		public unsafe static Int32 AutoRepairMesh(
			PackedMesh MeshIn, 
			ReadMeshCallbackFunc ReturnMeshCallback, 
			CallbackParams CallerParams,
			AutoRepairOptions* Options,
			int* CancelPointer)
        {
			// Dereferencing the pointer copies the struct, so the values are read once at the
			// start.
			AutoRepairOptions UseOptions = ((IntPtr)Options == IntPtr.Zero) ? new AutoRepairOptions() : *Options;

			// 0x3FFFFFFF bytes is just under 1 GiB. This limit keeps TotalBytes within the int
			// range that the Span constructor below needs.
			if (MeshIn.TotalBytes > 0x3FFFFFFFL)
				return (Int32)EMeshOpReturnCodes.InputMeshTooLarge;

			gb.triangle_mesh in_mesh = new gb.triangle_mesh();
            // ToArray copies the caller's bytes into a managed array, which MapFromBytes then
            // parses into in_mesh.
            Span<byte> meshbytes = new Span<byte>(MeshIn.Buffer.ToPointer(), (int)MeshIn.TotalBytes);
            triangle_mesh_util.MapFromBytes(meshbytes.ToArray(), ref in_mesh);
			// A nonzero ValidateMesh result counts as failure. Validation is skipped entirely when
			// bValidateInputMesh is 0.
			if (UseOptions.bValidateInputMesh != 0 && triangle_mesh_util.ValidateMesh(ref in_mesh) != 0)
				return (Int32)EMeshOpReturnCodes.InvalidInputMesh;

			GSDebug.PrintDebugString($"[AutoRepairMesh] input mesh has {in_mesh.num_triangles} triangles and {in_mesh.num_vertices} vertices");

            DMesh3 mesh = DMesh3Conversion.triangle_mesh_To_DMesh3(ref in_mesh);

            gs.MeshAutoRepair repair = new gs.MeshAutoRepair(mesh);
			// Options are clamped rather than rejected. RepairTolerance is floored at double
			// machine epsilon, so 0 becomes about 2.22e-16 and 5e4 becomes 10000. RemoveMode
			// values outside 0..2 collapse to the nearest valid mode.
			repair.RepairTolerance = g3.MathUtil.Clamp(UseOptions.RepairTolerance, 2.220446049250313e-16, 10000.0);
			repair.MinEdgeLengthTol = g3.MathUtil.Clamp(UseOptions.MinEdgeLengthTol, 0.0, 10000.0);
			repair.ErosionIterations = g3.MathUtil.Clamp(UseOptions.ErosionIterations, 0, 1000);
			repair.RemoveMode = (gs.MeshAutoRepair.RemoveModes) g3.MathUtil.Clamp(UseOptions.RemoveMode, 0, 2);
			repair.Apply();

			byte[] v = DMesh3Conversion.DMesh3_To_GeometryBufferBytes(mesh, new DMesh3ConversionOptions());
			unsafe
			{
				// The array is pinned only while the callback runs. The callback must copy the
				// bytes before it returns, because the pointer is no longer valid afterward.
				fixed (byte* v_pin = v)
				{
					PackedMesh packed_mesh = new PackedMesh();
					packed_mesh.Buffer = new IntPtr(v_pin);
					packed_mesh.TotalBytes = v.Length;
					ReturnMeshCallback(packed_mesh, CallerParams);
				}
			}

			return (Int32)EMeshOpReturnCodes.Ok;
        }




        public static Int32 AllocateNewMeshProcess(IntPtr arg, Int32 argLength)
        {
            return -1;
        }


        public static Int32 AppendNewInputMesh(IntPtr arg, Int32 argLength)
        {
            return -1;
        }


        public static Int32 RunMeshProcess_AutoRepair(IntPtr arg, Int32 argLength)
        {
            return -1;
        }

        public static Int32 GetMeshProcessOutputInfo(IntPtr arg, Int32 argLength)
        {
            return -1;
        }


        public static Int32 GetMeshProcessOutputMesh(IntPtr arg, Int32 argLength)
        {
            return -1;
        }


    }
}
