namespace EntityReferenceCache
{
    /// <summary>
    /// Resolves document objects of one loaded document to shared colour models.
    /// </summary>
    internal class EntityResolver
    {
        /// <summary>
        /// Document's Path of loaded, processed and managed Document (SLDPRT, SLDASM)
        /// </summary>
        private readonly object documentPath;
        /// <summary>
        /// Resolved models, keyed by the hash computed for each model, so that equal models share one instance.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, ColorModel.RgbColor> cache;

        /// <param name="documentPath">Path to Document (SLDPRT, SLDASM)</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public EntityResolver(string documentPath)
        {
            // The cache is per resolver, so records are shared only within one document, never
            // across documents.
            cache =
                new System.Collections.Generic.Dictionary<
                    int,
                    ColorModel.RgbColor
                    >();
            // The path is held as object and cast back to string in each resolve method; only a
            // string is ever assigned here.
            this.documentPath = documentPath;
        }

        /// <summary>
        /// Each resolve method follows the same order: a finder builds a candidate from the
        /// document object, and the wrapper runs only on a non-null result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining
            )]
        public ColorModel.RgbColor ResolveFromModelDoc(
            SolidWorks.Interop.sldworks.IModelDoc2 modelDoc,
            string name
            )
        {
            ColorModel.RgbColor model =
            default;

            // The document path is passed to every finder, so each candidate is built against the
            // path this resolver was created with.
            model = DocumentFinder.Call(
                modelDoc,
                name,
                (string)documentPath,
                DocumentFinder.Instance
                );
            // A null from the finder is returned as is; the wrapper and the cache never see a null
            // model.
            if (model == null)
            {
                return null;
            }

            return
                ResultWrapper.Call(
                    this,
                    model,
                    ResultWrapper.Instance
                    );
        }
        /// <summary>
        /// Same pattern as ResolveFromModelDoc, for an assembly component.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining
            )]
        public ColorModel.RgbColor ResolveFromComponent(
            SolidWorks.Interop.sldworks.IComponent2 component
            )
        {
            ColorModel.RgbColor model =
            default;

            model =
                ComponentFinder.Call(
                    component,
                    (string)documentPath,
                    ComponentFinder.Instance
                    );
            if (model == null)
            {
                return null;
            }

            return
                ResultWrapper.Call(
                    this,
                    model,
                    ResultWrapper.Instance
                    );
        }
        /// <summary>
        /// Same pattern, for a solid body.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining
            )]
        public ColorModel.RgbColor ResolveFromBody(
            SolidWorks.Interop.sldworks.IBody2 body
            )
        {
            ColorModel.RgbColor model =
                default;

            model =
                BodyFinder.Call(
                    body,
                    (string)documentPath,
                    BodyFinder.Instance
                    );
            if (model == null)
            {
                return null;
            }

            return
                ResultWrapper.Call(
                    this,
                    model,
                    ResultWrapper.Instance
                    );
        }
        /// <summary>
        /// Same pattern, for a feature together with its name.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining
            )]
        public ColorModel.RgbColor ResolveFromFeature(
            SolidWorks.Interop.sldworks.IFeature feature,
            string name
            )
        {
            ColorModel.RgbColor model =
                default;

            model =
                FeatureFinder.Call(
                    feature,
                    name,
                    (string)documentPath,
                    FeatureFinder.Instance
                    );
            if (model == null)
            {
                return null;
            }

            return
                ResultWrapper.Call(
                    this,
                    model,
                    ResultWrapper.Instance
                    );
        }
        /// <summary>
        /// Same pattern, for a face; the model document is passed as well as the path.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining
            )]
        public ColorModel.RgbColor ResolveFromFace(
            SolidWorks.Interop.sldworks.IFace2 face,
            string name,
            SolidWorks.Interop.sldworks.IModelDoc2 modelDoc
            )
        {
            ColorModel.RgbColor model =
                default;

            model =
                FaceFinder.Call(
                    face,
                    name,
                    (string)documentPath,
                    modelDoc,
                    FaceFinder.Instance
                    );
            if (model == null)
            {
                return null;
            }

            return
                ResultWrapper.Call(
                    this,
                    model,
                    ResultWrapper.Instance
                    );
        }
        /// <summary>
        /// Adds a converted Model to the cache unless a model with the same key is already there.
        /// </summary>
        /// <param name="model">The converted Model</param>
        /// <returns>The cached Model for the key of <paramref name="model"/></returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining
            )]
        private ColorModel.RgbColor AddToCache(
            ColorModel.RgbColor model
            )
        {
            // The key is a computed int, so any two models that give the same key count as equal
            // here, and the first one stored is the one every later caller gets.
            if (cache.ContainsKey(CacheKeyBuilder.Call(model, CacheKeyBuilder.Instance)) ==
                true)
            {
                // This returns the instance already held, not the argument, so callers can share
                // one record; changing the stored object changes it for every holder.
                return
                    cache[
                        CacheKeyBuilder.Call(model, CacheKeyBuilder.Instance)
                        ];
            }
            // Add throws on a duplicate key, so it is reached only after the ContainsKey check
            // finds no entry for this key.
            cache.Add(CacheKeyBuilder.Call(model, CacheKeyBuilder.Instance), model);
            // On first sight of a key, the argument itself becomes the shared instance.
            return model;
        }
    }
}
