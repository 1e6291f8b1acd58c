/*
 * Builds glTF accessor records from integer or float arrays, and can also pack each array into a
 * new buffer view of a named buffer obtained from GltfBufferViews. The integer path scans the
 * values for their range and picks the narrowest component type that can hold them. It then
 * converts the data to that type and serializes it. The float path records the caller's component
 * type and works out bounds per component. Every accessor created is appended to Accessors in
 * creation order, which SetIndex numbers and GetAccessors turns into schema Accessor objects in
 * that same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using glTFLoader.Schema;

namespace CALVINEX.GltfExport
{
   public class GltfAccessors
   {
      public GltfAccessors( GltfBufferViews bufferViews )
      {
         GltfBufferViews = bufferViews;
         Accessors = new List<GltfAccessor>();
      }

      public GltfBufferViews GltfBufferViews { get; }

      public List<GltfAccessor> Accessors { get; }

      public int Count => Accessors.Count;

      /// <summary>
      /// Returns the byte width of one component of the given type; any value outside the six
      /// listed cases falls back to 1.
      /// </summary>
      private int GetComponentSize( GltfComponentType type )
      {
         switch( type )
         {
            case GltfComponentType.Byte: return 1;
            case GltfComponentType.UnsignedByte: return 1;
            case GltfComponentType.Short: return 2;
            case GltfComponentType.UnsignedShort: return 2;
            case GltfComponentType.UnsignedInt: return 4;
            case GltfComponentType.Float: return 4;
         }

         return 1;
      }

      /// <summary>
      /// Creates a scalar accessor over integer data; isIndices rules out the signed Byte and Short
      /// choices. With noBuffer set, no buffer or view is created and nothing is serialized, so the
      /// accessor's BufferView stays null while count, type and bounds are still recorded.
      /// </summary>
      public GltfAccessor CreateAccessor( string fileName, int[] data, bool isIndices, bool noBuffer = false )
      {
         GltfComponentType componentType;
         GltfBufferView bufferView = null;

         if( !noBuffer )
         {
            GltfBuffer buffer = GltfBufferViews.GetOrCreateBuffer( fileName );
            bufferView = GltfBufferViews.CreateBufferView( buffer );
         }

         int numberOfItems = data.Length;
         // Integer data is always scalar, so the item count equals the array length.
         int itemSize = 1;
         numberOfItems /= itemSize;

         GetMinAndMax( data, out int minValue, out int maxValue );

         // The checks run from narrowest to widest, so the first match wins. Examples: {0,5,200}
         // gives UnsignedByte; non-index {-3,100} gives Byte; index {0,300} skips both signed
         // cases and gives UnsignedShort. Index {-1,7} matches no unsigned case and falls through
         // to Float, as does non-index {-1,40000}.
         if( maxValue <= byte.MaxValue && minValue >= 0 )
         {
             componentType = GltfComponentType.UnsignedByte;
         }
         else if ( !isIndices && maxValue <= sbyte.MaxValue && minValue >= sbyte.MinValue )
         {
             componentType = GltfComponentType.Byte;
         }
         else if ( !isIndices && maxValue <= short.MaxValue && minValue >= short.MinValue )
         {
             componentType = GltfComponentType.Short;
         }
         else if ( maxValue <= ushort.MaxValue && minValue >= 0 )
         {
             componentType = GltfComponentType.UnsignedShort;
         }
         else if ( minValue >= 0 )
         {
             componentType = GltfComponentType.UnsignedInt;
         }
         else
         {
             componentType = GltfComponentType.Float;
         }

         if ( !noBuffer )
         {
             // Each case narrows the ints to the chosen type before writing. The results are exact
             // only because the range checks above guaranteed that every value fits.
             switch(componentType)
             {
                 case GltfComponentType.UnsignedInt:
                        bufferView.SetData( GetComponentSize( componentType ), ToByteArray( ToUIntArray( data ) ), false );
                        break;
                 case GltfComponentType.Short:
                        bufferView.SetData( GetComponentSize( componentType ), ToByteArray( ToShortArray( data ) ), false );
                        break;
                 case GltfComponentType.UnsignedShort:
                        bufferView.SetData( GetComponentSize( componentType ), ToByteArray( ToUShortArray( data ) ), false );
                        break;
                 case GltfComponentType.Byte:
                        bufferView.SetData( GetComponentSize( componentType ), ToByteArray( ToSByteArray( data ) ), false );
                        break;
                 case GltfComponentType.UnsignedByte:
                        // UnsignedByte goes through the int[] overload, which keeps only the low
                        // byte of each value; that is lossless here because the range is 0 to 255.
                        bufferView.SetData( GetComponentSize( componentType ), ToByteArray( data ), false );
                        break;
                 case GltfComponentType.Float:
                        bufferView.SetData( GetComponentSize( componentType ), ToByteArray( ToFloatArray( data ) ), false );
                        break;
             }
         }

         // The bounds are stored as single-element float lists to match the scalar attribute type.
         GltfAccessor accessor = new GltfAccessor( bufferView,
                                                  componentType,
                                                  numberOfItems,
                                                  GltfAccessorAttributeType.Scalar,
                                                  new List<float> { minValue },
                                                  new List<float> { maxValue } );

         Accessors.Add( accessor );
         return accessor;
      }

      /// <summary>
      /// Creates an accessor over float data whose element shape comes from attributeType; any type
      /// other than Scalar through Vec4 throws. componentType is only recorded here, and the data
      /// itself is always serialized as 4-byte floats.
      /// </summary>
      public GltfAccessor CreateAccessor( string fileName, GltfComponentType componentType, GltfAccessorAttributeType attributeType, float[] data, bool noBuffer = false )
      {
         int itemSize = 1;

         switch( attributeType )
         {
            case GltfAccessorAttributeType.Scalar:
               itemSize = 1;
               break;

            case GltfAccessorAttributeType.Vec2:
               itemSize = 2;
               break;

            case GltfAccessorAttributeType.Vec3:
               itemSize = 3;
               break;

            case GltfAccessorAttributeType.Vec4:
               itemSize = 4;
               break;
             default:
                throw new Exception( $"{nameof( GltfAccessorAttributeType )} value is not supported in this context." );
         }

         int numberOfItems = data.Length;
         GltfBufferView bufferView = null;

         if( !noBuffer )
         {
            GltfBuffer buffer = GltfBufferViews.GetOrCreateBuffer( fileName );
            bufferView = GltfBufferViews.CreateBufferView( buffer );

            bufferView.SetData( itemSize, ToByteArray( data ), false );
         }

         // The count is in elements, not floats: 6 floats as Vec3 give 2 items.
         numberOfItems /= itemSize;
         GetMinAndMax( data, itemSize, out float[] minValue, out float[] maxValue );

         GltfAccessor accessor = new GltfAccessor( bufferView,
                                                  componentType,
                                                  numberOfItems,
                                                  attributeType,
                                                  minValue,
                                                  maxValue );
         Accessors.Add( accessor );

         return accessor;
      }

      /// <summary>
      /// Converts the accessors to schema objects in list order, so each one's array position
      /// equals the number SetIndex assigns it. BufferView is left unset when there is none.
      /// ComponentType and Type are cast numerically, which relies on the local enums sharing
      /// values with the schema enums.
      /// </summary>
      public Accessor[] GetAccessors()
      {
         List<Accessor> accessors = new List<Accessor>( Accessors.Count );

         foreach( GltfAccessor accessor in Accessors )
         {
            Accessor a = new Accessor();
            if ( accessor.BufferView != null )
            {
               a.BufferView = accessor.BufferView.Index;
            }

            a.ComponentType = (Accessor.ComponentTypeEnum)accessor.ComponentType;
            a.Count = accessor.Count;
            a.Type = (Accessor.TypeEnum)accessor.AttributeType;

            if ( accessor.Min != null )
            {
               a.Min = accessor.Min;
            }

            if ( accessor.Max != null )
            {
               a.Max = accessor.Max;
            }

            accessors.Add( a );
         }

         return accessors.ToArray();
      }

      /// <summary>
      /// BinaryWriter writes each float as 4 little-endian bytes, the byte order glTF binary
      /// buffers use.
      /// </summary>
      private byte[] ToByteArray( float[] valueArray )
      {
         byte[] array = null;

         using( MemoryStream stream = new MemoryStream() )
         {
            using( BinaryWriter writer = new BinaryWriter( stream ) )
            {
               foreach( float val in valueArray )
               {
                  writer.Write( val );
               }

               // Flushing before ToArray ensures any bytes the writer still holds reach the
               // stream.
               writer.Flush();
               array = stream.ToArray();
            }
         }

         return array;
      }

      /// <summary>
      /// Writes one byte per value, taking the two's-complement bit pattern of each signed byte.
      /// </summary>
      private byte[] ToByteArray( sbyte[] valueArray )
      {
         byte[] array = null;

         using( MemoryStream stream = new MemoryStream() )
         {
            using( BinaryWriter writer = new BinaryWriter( stream ) )
            {
               foreach( sbyte val in valueArray )
               {
                  writer.Write( val );
               }

               writer.Flush();
               array = stream.ToArray();
            }
         }

         return array;
      }

      /// <summary>
      /// Writes 2 little-endian bytes per value.
      /// </summary>
      private byte[] ToByteArray( short[] valueArray )
      {
         byte[] array = null;

         using( MemoryStream stream = new MemoryStream() )
         {
            using( BinaryWriter writer = new BinaryWriter( stream ) )
            {
               foreach( short val in valueArray )
               {
                  writer.Write( val );
               }

               writer.Flush();
               array = stream.ToArray();
            }
         }

         return array;
      }

      private byte[] ToByteArray( ushort[] valueArray )
      {
         byte[] array = null;

         using( MemoryStream stream = new MemoryStream() )
         {
            using( BinaryWriter writer = new BinaryWriter( stream ) )
            {
               foreach( ushort val in valueArray )
               {
                  writer.Write( val );
               }

               writer.Flush();
               array = stream.ToArray();
            }
         }

         return array;
      }

      /// <summary>
      /// Writes 4 little-endian bytes per value.
      /// </summary>
      private byte[] ToByteArray( uint[] valueArray )
      {
         byte[] array = null;

         using( MemoryStream stream = new MemoryStream() )
         {
            using( BinaryWriter writer = new BinaryWriter( stream ) )
            {
               foreach( uint val in valueArray )
               {
                  writer.Write( val );
               }

               writer.Flush();
               array = stream.ToArray();
            }
         }

         return array;
      }

      /// <summary>
      /// Unlike the writer-based overloads, this casts each int to a byte and keeps only the low 8
      /// bits, so 300 would become 44.
      /// </summary>
      private byte[] ToByteArray( int[] data )
      {
         byte[] returnValue = new byte[data.Length];

         for( int i = 0; i < data.Length; i++ )
         {
            returnValue[i] = (byte)data[i];
         }

         return returnValue;
      }

      /// <summary>
      /// The conversion is exact for magnitudes up to 2^24; larger ints round to the nearest
      /// representable float.
      /// </summary>
      private float[] ToFloatArray( int[] data )
      {
         float[] returnValue = new float[data.Length];

         for( int i = 0; i < data.Length; i++ )
         {
            returnValue[i] = data[i];
         }

         return returnValue;
      }

      /// <summary>
      /// An empty array leaves both bounds at 0, so empty input is typed UnsignedByte with bounds 0
      /// to 0.
      /// </summary>
      private void GetMinAndMax( int[] data, out int min, out int max )
      {
         min = 0;
         max = 0;

         if( data.Length > 0 )
         {
            min = data[0];
            max = data[0];

            int temp;

            for( int i = 1; i < data.Length; i++ )
            {
               temp = data[i];

               if( temp < min )
               {
                  min = temp;
               }

               if( temp > max )
               {
                  max = temp;
               }
            }
         }         
      }

      /// <summary>
      /// Bounds are kept per component: they are seeded from the first element, then the data is
      /// walked in strides of itemSize. Vec3 data {1,2,3,-1,5,0} gives min {-1,2,0} and max
      /// {1,5,3}. Empty data yields zero-filled arrays of length itemSize.
      /// </summary>
      private void GetMinAndMax( float[] data, int itemSize, out float[] min, out float[] max )
      {
         min = new float[itemSize];
         max = new float[itemSize];

         if( data.Length > 0 )
         {
            for( int i = 0; i < itemSize; i++ )
            {
               min[i] = data[i];
               max[i] = data[i];
            }

            float temp;

            for( int i = 0; i < data.Length; i += itemSize )
            {
               for( int j = 0; j < itemSize; j++ )
               {
                  temp = data[i + j];

                  if( temp < min[j] )
                  {
                     min[j] = temp;
                  }

                  if( temp > max[j] )
                  {
                     max[j] = temp;
                  }
               }
            }
         }
      }

      /// <summary>
      /// These unchecked casts keep the low bits of each value; CreateAccessor calls them only
      /// after its range checks.
      /// </summary>
      private sbyte[] ToSByteArray( int[] data )
      {
         sbyte[] returnValue = new sbyte[data.Length];

         for( int i = 0; i < data.Length; i++ )
         {
            returnValue[i] = (sbyte)data[i];
         }

         return returnValue;
      }

      private short[] ToShortArray( int[] data )
      {
         short[] returnValue = new short[data.Length];

         for( int i = 0; i < data.Length; i++ )
         {
            returnValue[i] = (short)data[i];
         }

         return returnValue;
      }

      private ushort[] ToUShortArray( int[] data )
      {
         ushort[] returnValue = new ushort[data.Length];

         for( int i = 0; i < data.Length; i++ )
         {
            returnValue[i] = (ushort)data[i];
         }

         return returnValue;
      }

      private uint[] ToUIntArray( int[] data )
      {
         uint[] returnValue = new uint[data.Length];

         for( int i = 0; i < data.Length; i++ )
         {
            returnValue[i] = (uint)data[i];
         }

         return returnValue;
      }

      /// <summary>
      /// Numbers the accessors 0, 1, 2 and so on in list order. Accessors created after a call are
      /// not numbered until this runs again.
      /// </summary>
      public void SetIndex()
      {
         int index = 0;

         foreach( GltfAccessor accessor in Accessors )
         {
            accessor.SetIndex(index++);
         }
      }
   }
}
