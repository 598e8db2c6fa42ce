/*
 * Inserts a generated part or assembly file into a SolidWorks assembly, either by adding the
 * component at a computed point or by opening the interactive insert command. The insertion point
 * is chosen when the assembly is captured: first a picked face, edge or vertex, then a face hit by
 * a ray through the centre of the view, then the centre of the assembly's bounding box, then the
 * origin. Every path that inserts re-activates the target assembly by its title first, because
 * opening the model file can change which document is active. SolidWorks failures become
 * exceptions carrying ASSEMINSERT codes, except during point lookup, where COM errors only log a
 * warning and fall back to a simpler point.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator {
    /// <summary>
    /// Holds no state, so one instance can serve any number of assemblies and calls.
    /// </summary>
    internal sealed class GeneratedModelAssemblyInsertionService {
        /// <summary>
        /// Command id passed to SldWorks.RunCommand to open the insert component page.
        /// </summary>
        private const int InsertComponentCommand = 13;

        /// <summary>
        /// Returns null when the application is null, no document is active, or the active document
        /// is not an assembly.
        /// </summary>
        public ModelDoc2 CaptureActiveAssembly( SldWorks application ) {
            ModelDoc2 model = application == null ? null : application.ActiveDoc as ModelDoc2;
            return IsAssembly( model ) ? model : null;
        }

        /// <summary>
        /// Reads the point now, while the user's selection and view still belong to the assembly,
        /// before any later call opens another document. The point stays null when no assembly is
        /// active.
        /// </summary>
        public ModelDoc2 CaptureActiveAssembly( SldWorks application, out double[] insertionPoint ) {
            insertionPoint = null;
            ModelDoc2 assemblyModel = CaptureActiveAssembly( application );
            if( assemblyModel == null ) {
                return null;
            }

            insertionPoint = GetInsertionPoint( application, assemblyModel );
            return assemblyModel;
        }

        /// <summary>
        /// Returns without doing anything when the target is null or the model has never been saved
        /// (empty path), since the insert command needs a file on disk. The application and model
        /// are still null-checked first.
        /// </summary>
        public void StartInteractiveInsertion( SldWorks application, ModelDoc2 targetAssembly, ModelDoc2 generatedModel ) {
            if( targetAssembly == null ) {
                return;
            }

            ValidateInput( application, generatedModel );
            if( string.IsNullOrWhiteSpace( generatedModel.GetPathName() ) ) {
                return;
            }

            ActivateAssembly( application, targetAssembly );
            // RunCommand returns false when the command could not start; that case becomes error
            // 010.
            if( !application.RunCommand( InsertComponentCommand, "" ) ) {
                throw new InvalidOperationException( "[ASSEMINSERT-010] Failed to open the SolidWorks Insert Component page." );
            }
        }

        /// <summary>
        /// The file is checked and opened before the target is looked at, so a missing file or
        /// closed application throws even when targetAssembly is null.
        /// </summary>
        public void StartInteractiveInsertion( SldWorks application, ModelDoc2 targetAssembly, string modelFilePath ) {
            ValidateModelFile( application, modelFilePath );
            ModelDoc2 generatedModel = OpenModelFile( application, modelFilePath );
            StartInteractiveInsertion( application, targetAssembly, generatedModel );
        }

        /// <summary>
        /// Opening the file first loads it into SolidWorks before AddComponent5 is given its path.
        /// A null insertionPoint is allowed and later becomes the origin.
        /// </summary>
        public void InsertModelFile( SldWorks application, ModelDoc2 targetAssembly, string modelFilePath, double[] insertionPoint ) {
            if( targetAssembly == null ) {
                return;
            }

            ValidateModelFile( application, modelFilePath );
            OpenModelFile( application, modelFilePath );
            InsertComponent( application, targetAssembly, modelFilePath, insertionPoint );
        }

        private void InsertComponent(
            SldWorks application,
            ModelDoc2 targetAssembly,
            string savedModelPath,
            double[] insertionPoint ) {
            // Activation also rebuilds the assembly; the returned document is used instead of
            // targetAssembly so the insert goes into what SolidWorks actually made active.
            ModelDoc2 activeAssemblyModel = ActivateAssembly( application, targetAssembly );
            AssemblyDoc assemblyDocument = activeAssemblyModel as AssemblyDoc;
            // Any null, short or non-finite point is replaced by (0,0,0) here, so both
            // AddComponent5 and SetComponentOrigin receive a usable point.
            double[] point = GetValidPointOrOrigin( insertionPoint );
            Component2 insertedComponent = assemblyDocument == null
                                               ? null
                                               : assemblyDocument.AddComponent5( savedModelPath,
                                                                                 ( int )swAddComponentConfigOptions_e.swAddComponentConfigOptions_CurrentSelectedConfig,
                                                                                 "",
                                                                                 false,
                                                                                 "",
                                                                                 point[ 0 ],
                                                                                 point[ 1 ],
                                                                                 point[ 2 ] );
            // Also covers the case where the active model could not be cast to AssemblyDoc, so the
            // UpdateBox call below never runs on null.
            if( insertedComponent == null ) {
                throw new InvalidOperationException( "[ASSEMINSERT-004] Failed to insert the saved model into the assembly." );
            }

            // The component is then given an explicit translation to the same point and solved,
            // and any failure there raises error 006.
            SetComponentOrigin( application, insertedComponent, point );
            // Refreshes the assembly's bounding box and rebuilds so the new component is reflected
            // in the model.
            assemblyDocument.UpdateBox();
            activeAssemblyModel.EditRebuild3();
        }

        private static ModelDoc2 OpenModelFile( SldWorks application, string modelFilePath ) {
            int errors = 0;
            int warnings = 0;
            // Opened silently so no dialogs interrupt the call; errors and warnings receive
            // SolidWorks' result codes.
            ModelDoc2 openedModel = application.OpenDoc6( modelFilePath,
                                                          GetDocumentType( modelFilePath ),
                                                          ( int )swOpenDocOptions_e.swOpenDocOptions_Silent,
                                                          "",
                                                          ref errors,
                                                          ref warnings );
            if( openedModel != null ) {
                return openedModel;
            }

            // Only the error code is reported; warnings are ignored.
            throw new InvalidOperationException( "[ASSEMINSERT-007] Failed to open the model file. SolidWorks open error: " + errors + "." );
        }

        /// <summary>
        /// Only a case-insensitive .SLDASM extension counts as an assembly; every other extension,
        /// including none, is opened as a part.
        /// </summary>
        private static int GetDocumentType( string modelFilePath ) {
            return string.Equals( Path.GetExtension( modelFilePath ) ?? "",
                                  ".SLDASM",
                                  StringComparison.OrdinalIgnoreCase )
                       ? ( int )swDocumentTypes_e.swDocASSEMBLY
                       : ( int )swDocumentTypes_e.swDocPART;
        }

        /// <summary>
        /// Replaces the component's placement with a pure translation to point, discarding any
        /// rotation; error 006 covers both a transform that could not be built and a solve that
        /// failed.
        /// </summary>
        private static void SetComponentOrigin( SldWorks application, Component2 component, double[] point ) {
            MathUtility mathUtility = application.GetMathUtility() as MathUtility;
            MathTransform transform = mathUtility == null ? null : mathUtility.CreateTransform( CreateTranslationTransform( point ) ) as MathTransform;
            if( transform != null && component.SetTransformAndSolve2( transform ) ) {
                return;
            }

            throw new InvalidOperationException( "[ASSEMINSERT-006] Failed to position the inserted component." );
        }

        /// <summary>
        /// Looks the document up by title rather than by reference; the activation error code is
        /// included in error 003 when the result is not an assembly.
        /// </summary>
        private static ModelDoc2 ActivateAssembly( SldWorks application, ModelDoc2 targetAssembly ) {
            int errors = 0;
            ModelDoc2 activeAssemblyModel = application.ActivateDoc3( targetAssembly.GetTitle(),
                                                                      false,
                                                                      ( int )swRebuildOnActivation_e.swRebuildActiveDoc,
                                                                      ref errors ) as ModelDoc2;
            if( IsAssembly( activeAssemblyModel ) ) {
                return activeAssemblyModel;
            }

            throw new InvalidOperationException( "[ASSEMINSERT-003] Failed to reactivate the original assembly. SolidWorks activation error: " + errors + "." );
        }

        /// <summary>
        /// bounds is declared outside the try so the catch can still use the box centre when the
        /// COM failure happened after the bounds were read. Example: a failure inside the ray pick
        /// falls back to the box centre, while a failure while reading the selection falls back to
        /// (0,0,0).
        /// </summary>
        private static double[] GetInsertionPoint( SldWorks application, ModelDoc2 assemblyModel ) {
            double[] bounds = null;
            try {
                double[] selectedPoint = GetSelectedInsertionPoint( assemblyModel );
                if( selectedPoint != null ) {
                    return selectedPoint;
                }

                bounds = GetAssemblyBounds( assemblyModel );
                if( bounds == null ) {
                    return CreateOrigin();
                }

                return GetViewCenterSurfacePoint( application, assemblyModel, bounds ) ?? GetBoxCenter( bounds );
            }
            catch( COMException exception ) {
                Trace.TraceWarning( "[ASSEMINSERT-005] Failed to determine the requested insertion point. " + exception.Message );
                return bounds == null ? CreateOrigin() : GetBoxCenter( bounds );
            }
        }

        /// <summary>
        /// Selection indices are one-based. The first selected face, edge or vertex that yields a
        /// valid point wins; other selection types are skipped.
        /// </summary>
        private static double[] GetSelectedInsertionPoint( ModelDoc2 model ) {
            SelectionMgr selectionManager = model.SelectionManager as SelectionMgr;
            if( selectionManager == null ) {
                return null;
            }

            int selectedCount = selectionManager.GetSelectedObjectCount2( -1 );
            for( int index = 1; index <= selectedCount; index++ ) {
                int selectionType = selectionManager.GetSelectedObjectType3( index, -1 );
                if( !IsInsertionSelectionType( selectionType ) ) {
                    continue;
                }

                double[] point = GetClosestSelectionPoint( selectionManager, index, selectionType );
                if( point != null ) {
                    return point;
                }
            }

            return null;
        }

        /// <summary>
        /// The raw pick point is snapped onto the selected entity; if snapping yields nothing
        /// usable, the raw pick point is returned instead.
        /// </summary>
        private static double[] GetClosestSelectionPoint( SelectionMgr selectionManager, int index, int selectionType ) {
            double[] selectionPoint =
                GetNumericArray( selectionManager.GetSelectionPoint2( index, -1 ), 3 );
            if( selectionPoint == null ) {
                return null;
            }

            return GetNumericArray( GetClosestPoint( selectionManager.GetSelectedObject6( index, -1 ),
                                                     selectionType,
                                                     selectionPoint ),
                                    3 ) ?? selectionPoint;
        }

        /// <summary>
        /// Anything that is neither a face nor an edge is treated as a vertex; if the cast fails,
        /// null is returned and the caller keeps the raw pick point.
        /// </summary>
        private static object GetClosestPoint( object selectedObject, int selectionType, double[] point ) {
            if( selectionType == ( int )swSelectType_e.swSelFACES ) {
                Face2 face = selectedObject as Face2;
                return face == null
                           ? null
                           : face.GetClosestPointOn( point[ 0 ], point[ 1 ], point[ 2 ] );
            }

            if( selectionType == ( int )swSelectType_e.swSelEDGES ) {
                Edge edge = selectedObject as Edge;
                return edge == null
                           ? null
                           : edge.GetClosestPointOn( point[ 0 ], point[ 1 ], point[ 2 ] );
            }

            Vertex vertex = selectedObject as Vertex;
            return vertex == null
                       ? null
                       : vertex.GetClosestPointOn( point[ 0 ], point[ 1 ], point[ 2 ] );
        }

        /// <summary>
        /// Returns null when the view, its visible box, the math utility or the inverted view
        /// transform is missing, letting the caller use the box centre. The inverse maps screen
        /// coordinates back into model space.
        /// </summary>
        private static double[] GetViewCenterSurfacePoint( SldWorks application, ModelDoc2 model, double[] bounds ) {
            ModelView activeView = model.ActiveView as ModelView;
            double[] visibleBox = GetNumericArray( activeView == null ? null : activeView.GetVisibleBox(), 4 );
            MathUtility mathUtility = application.GetMathUtility() as MathUtility;
            MathTransform orientation = activeView == null ? null : activeView.Transform;
            MathTransform inverse = orientation == null ? null : orientation.Inverse() as MathTransform;
            if( visibleBox == null || mathUtility == null || inverse == null ) {
                return null;
            }

            double[] screenCenter = GetScreenCenter( visibleBox );
            double[] origin;
            double[] direction;
            return TryCreateViewRay( activeView, mathUtility, inverse, screenCenter, bounds,
                                     out origin, out direction )
                       ? SelectSurfacePoint( model, origin, direction )
                       : null;
        }

        /// <summary>
        /// Builds a ray through the model point under the screen centre. With perspective it starts
        /// at the eye point; otherwise the direction comes from two screen points at depths 0 and
        /// 1, and the origin is moved behind the assembly box so the ray crosses the whole model.
        /// </summary>
        private static bool TryCreateViewRay(
            ModelView view,
            MathUtility mathUtility,
            MathTransform inverse,
            double[] screenCenter,
            double[] bounds,
            out double[] origin,
            out double[] direction ) {
            origin = null;
            direction = null;

            double[] projectedModelPoint = TransformScreenPoint( mathUtility, inverse, screenCenter );
            if( projectedModelPoint == null ) {
                return false;
            }

            if( view.HasPerspective() ) {
                origin = TransformScreenPoint( mathUtility, inverse, GetNumericArray( view.GetEyePoint(), 3 ) );
                direction = Normalize( Subtract( projectedModelPoint, origin ) );
                // Fails when the eye point is missing or coincides with the projected point, since
                // Normalize then returns null.
                return origin != null && direction != null;
            }

            double[] viewDepthPoint = TransformScreenPoint( mathUtility,
                                                            inverse,
                                                            new[] { screenCenter[ 0 ], screenCenter[ 1 ], 1.0 } );
            direction = Normalize( Subtract( projectedModelPoint, viewDepthPoint ) );
            origin = direction == null ? null : GetRayOrigin( projectedModelPoint, direction, bounds );
            return origin != null;
        }

        /// <summary>
        /// Clearing first ensures the ray-selected face is at index 1. The finally block clears
        /// again so the helper face never stays selected, even when an exception is thrown.
        /// </summary>
        private static double[] SelectSurfacePoint( ModelDoc2 model, double[] origin, double[] direction ) {
            double[] rayPoint = {
                                    origin[ 0 ], origin[ 1 ], origin[ 2 ],
                                    direction[ 0 ], direction[ 1 ], direction[ 2 ],
                                    0
                                };
            model.ClearSelection2( true );
            try {
                if( !model.SelectByRay( rayPoint, ( int )swSelectType_e.swSelFACES ) ) {
                    return null;
                }

                SelectionMgr selectionManager = model.SelectionManager as SelectionMgr;
                return selectionManager == null
                           ? null
                           : GetClosestSelectionPoint( selectionManager,
                                                       1,
                                                       ( int )swSelectType_e.swSelFACES );
            }
            finally {
                model.ClearSelection2( true );
            }
        }

        /// <summary>
        /// Null input gives null, so a missing eye point falls through to the caller's null check.
        /// </summary>
        private static double[] TransformScreenPoint( MathUtility mathUtility, MathTransform inverse, double[] screenPoint ) {
            if( screenPoint == null ) {
                return null;
            }

            MathPoint mathPoint = mathUtility.CreatePoint( screenPoint ) as MathPoint;
            MathPoint transformedPoint = mathPoint == null ? null : mathPoint.MultiplyTransform( inverse ) as MathPoint;
            return GetNumericArray( transformedPoint == null ? null : transformedPoint.ArrayData, 3 );
        }

        /// <summary>
        /// Returns six finite values, or null if the model is not an assembly or the box is
        /// unusable. The index pairs used below treat them as minimum x, y, z followed by maximum
        /// x, y, z.
        /// </summary>
        private static double[] GetAssemblyBounds( ModelDoc2 model ) {
            AssemblyDoc assemblyDocument = model as AssemblyDoc;
            return GetNumericArray( assemblyDocument == null ? null : assemblyDocument.GetBox( 0 ), 6 );
        }

        /// <summary>
        /// Averages opposite corners of the visible box; depth 0 marks a point in the screen plane.
        /// </summary>
        private static double[] GetScreenCenter( double[] visibleBox ) {
            return new[] { ( visibleBox[ 0 ] + visibleBox[ 2 ] ) / 2.0, ( visibleBox[ 1 ] + visibleBox[ 3 ] ) / 2.0, 0.0 };
        }

        /// <summary>
        /// For each axis the code takes the box minimum when the direction component is
        /// non-negative, otherwise the maximum, giving the smallest projection of any box corner
        /// onto the direction. The origin is placed a box diagonal (at least 1 mm) before that
        /// projection along the ray. Example: unit cube, direction (0,0,1), linePoint (0.5,0.5,5):
        /// projection 0, diagonal 1.732, distance 0 - 1.732 - 5 = -6.732, origin (0.5,0.5,-1.732).
        /// </summary>
        private static double[] GetRayOrigin( double[] linePoint, double[] direction, double[] bounds ) {
            double farthestCorner = ( direction[ 0 ] >= 0 ? bounds[ 0 ] : bounds[ 3 ] ) * direction[ 0 ] +
                                    ( direction[ 1 ] >= 0 ? bounds[ 1 ] : bounds[ 4 ] ) * direction[ 1 ] +
                                    ( direction[ 2 ] >= 0 ? bounds[ 2 ] : bounds[ 5 ] ) * direction[ 2 ];
            const double bufferLength = 0.001;
            double distance = farthestCorner - Math.Max( GetBoxDiagonal( bounds ), bufferLength ) - Dot( linePoint, direction );
            return new[] {
                             linePoint[ 0 ] + direction[ 0 ] * distance,
                             linePoint[ 1 ] + direction[ 1 ] * distance,
                             linePoint[ 2 ] + direction[ 2 ] * distance
                         };
        }

        private static double[] GetBoxCenter( double[] bounds ) {
            return new[] {
                             ( bounds[ 0 ] + bounds[ 3 ] ) / 2.0,
                             ( bounds[ 1 ] + bounds[ 4 ] ) / 2.0,
                             ( bounds[ 2 ] + bounds[ 5 ] ) / 2.0
                         };
        }

        /// <summary>
        /// Length of the box diagonal, used to place the ray origin outside the box.
        /// </summary>
        private static double GetBoxDiagonal( double[] bounds ) {
            double xLength = bounds[ 3 ] - bounds[ 0 ];
            double yLength = bounds[ 4 ] - bounds[ 1 ];
            double zLength = bounds[ 5 ] - bounds[ 2 ];
            return Math.Sqrt( xLength * xLength + yLength * yLength + zLength * zLength );
        }

        /// <summary>
        /// A zero-length vector yields null rather than a division by zero, which makes the ray
        /// setup report failure.
        /// </summary>
        private static double[] Normalize( double[] vector ) {
            if( vector == null ) {
                return null;
            }

            double length = Math.Sqrt( Dot( vector, vector ) );
            if( length <= double.Epsilon ) {
                return null;
            }

            return new[] { vector[ 0 ] / length, vector[ 1 ] / length, vector[ 2 ] / length };
        }

        /// <summary>
        /// Null operands propagate as null so chained ray math needs only one null check at the
        /// end.
        /// </summary>
        private static double[] Subtract( double[] left, double[] right ) {
            return left == null || right == null
                       ? null
                       : new[] { left[ 0 ] - right[ 0 ], left[ 1 ] - right[ 1 ], left[ 2 ] - right[ 2 ] };
        }

        private static double Dot( double[] left, double[] right ) {
            return left[ 0 ] * right[ 0 ] + left[ 1 ] * right[ 1 ] + left[ 2 ] * right[ 2 ];
        }

        private static bool IsAssembly( ModelDoc2 model ) {
            // The cast selects the SolidWorks interface method returning a document type code, not
            // object.GetType.
            return model != null && ( ( IModelDoc2 )model ).GetType() == ( int )swDocumentTypes_e.swDocASSEMBLY;
        }

        private static bool IsInsertionSelectionType( int selectionType ) {
            return selectionType == ( int )swSelectType_e.swSelFACES ||
                   selectionType == ( int )swSelectType_e.swSelEDGES ||
                   selectionType == ( int )swSelectType_e.swSelVERTICES;
        }

        /// <summary>
        /// A fresh origin array is returned whenever the point fails validation.
        /// </summary>
        private static double[] GetValidPointOrOrigin( double[] point ) {
            return IsValidPoint( point ) ? point : CreateOrigin();
        }

        /// <summary>
        /// Extra elements past index 2 are ignored; only the first three must be finite.
        /// </summary>
        private static bool IsValidPoint( double[] point ) {
            if( point == null || point.Length < 3 ) {
                return false;
            }

            for( int index = 0; index < 3; index++ ) {
                if( double.IsNaN( point[ index ] ) || double.IsInfinity( point[ index ] ) ) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Accepts any one-dimensional COM array and honours its lower bound, copying only the
        /// first requiredLength values. Example: a four-value array asked for 3 returns its first
        /// three values, but any NaN or infinity among them yields null.
        /// </summary>
        private static double[] GetNumericArray( object source, int requiredLength ) {
            Array array = source as Array;
            if( array == null || array.Rank != 1 || array.Length < requiredLength ) {
                return null;
            }

            double[] values = new double[ requiredLength ];
            int lowerBound = array.GetLowerBound( 0 );
            for( int index = 0; index < requiredLength; index++ ) {
                values[ index ] = Convert.ToDouble( array.GetValue( lowerBound + index ) );
            }

            return IsValidNumericArray( values ) ? values : null;
        }

        private static bool IsValidNumericArray( double[] values ) {
            foreach( double value in values ) {
                if( double.IsNaN( value ) || double.IsInfinity( value ) ) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns a new zeroed array on every call, so callers never share an instance.
        /// </summary>
        private static double[] CreateOrigin() {
            return new double[ 3 ];
        }

        /// <summary>
        /// Sixteen values for MathUtility.CreateTransform: an identity rotation, the translation,
        /// then a scale of 1 and three trailing zeros.
        /// </summary>
        private static double[] CreateTranslationTransform( double[] point ) {
            return new double[] {
                                    1, 0, 0,
                                    0, 1, 0,
                                    0, 0, 1,
                                    point[ 0 ],
                                    point[ 1 ],
                                    point[ 2 ],
                                    1, 0, 0, 0
                                };
        }

        private static void ValidateInput( SldWorks application, ModelDoc2 generatedModel ) {
            if( application == null ) {
                throw new ArgumentNullException( "application", "[ASSEMINSERT-001] SolidWorks application is not connected." );
            }

            if( generatedModel == null ) {
                throw new ArgumentNullException( "generatedModel", "[ASSEMINSERT-002] Generated model is not available." );
            }
        }

        /// <summary>
        /// Requires the file to exist on disk before SolidWorks is asked to open it; both a blank
        /// path and a missing file produce error 009.
        /// </summary>
        private static void ValidateModelFile( SldWorks application, string modelFilePath ) {
            if( application == null ) {
                throw new ArgumentNullException( "application", "[ASSEMINSERT-008] SolidWorks application is not connected." );
            }

            if( string.IsNullOrWhiteSpace( modelFilePath ) || !File.Exists( modelFilePath ) ) {
                throw new InvalidOperationException( "[ASSEMINSERT-009] The model file does not exist." );
            }
        }
    }
}
