namespace EntityReferenceCache
{
    /// <summary>
    /// Resolves document objects of one loaded document to shared colour models.
    /// </summary>
    internal class EntityResolver
    {
        /// <summary>
        /// Folder onto which the models' texture paths are rebased
        /// </summary>
        private readonly string textureRoot;
        /// <summary>
        /// Resolved models, keyed by the hash computed for each model, so that equal models share one instance.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, ColorModel.RgbColor> cache;

        /// <param name="textureRoot">Folder onto which the models' texture paths are rebased</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public EntityResolver(string textureRoot)
        {
            // The cache is per resolver, so records are shared only within one document, never
            // across documents.
            cache =
                new System.Collections.Generic.Dictionary<
                    int,
                    ColorModel.RgbColor
                    >();
            this.textureRoot = textureRoot;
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
            string configurationName
            )
        {
            ColorModel.RgbColor model =
            default;

            // The texture root is passed to every finder, so each candidate is built against the
            // folder this resolver was created with.
            model = ColorModel.RgbColor.CreateFromModelDoc(
                modelDoc,
                configurationName,
                textureRoot
                );
            // A null from the finder is returned as is; the wrapper and the cache never see a null
            // model.
            if (model == null)
            {
                return null;
            }

            return
                AddToCache(
                    model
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
                ColorModel.RgbColor.CreateFromComponent(
                    component,
                    textureRoot
                    );
            if (model == null)
            {
                return null;
            }

            return
                AddToCache(
                    model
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
                ColorModel.RgbColor.CreateFromBody(
                    body,
                    null,
                    textureRoot
                    );
            if (model == null)
            {
                return null;
            }

            return
                AddToCache(
                    model
                    );
        }
        /// <summary>
        /// Same pattern, for a feature in a configuration.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining
            )]
        public ColorModel.RgbColor ResolveFromFeature(
            SolidWorks.Interop.sldworks.IFeature feature,
            string configurationName
            )
        {
            ColorModel.RgbColor model =
                default;

            model =
                ColorModel.RgbColor.CreateFromFeature(
                    feature,
                    configurationName,
                    textureRoot,
                    null
                    );
            if (model == null)
            {
                return null;
            }

            return
                AddToCache(
                    model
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
            string configurationName,
            SolidWorks.Interop.sldworks.IModelDoc2 modelDoc
            )
        {
            ColorModel.RgbColor model =
                default;

            model =
                ColorModel.RgbColor.CreateFromFace(
                    face,
                    textureRoot
                    );
            if (model == null)
            {
                return null;
            }

            return
                AddToCache(
                    model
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
            if (cache.ContainsKey(model.GetHashCode()) ==
                true)
            {
                // This returns the instance already held, not the argument, so callers can share
                // one record; changing the stored object changes it for every holder.
                return
                    cache[
                        model.GetHashCode()
                        ];
            }
            // Add throws on a duplicate key, so it is reached only after the ContainsKey check
            // finds no entry for this key.
            cache.Add(model.GetHashCode(), model);
            // On first sight of a key, the argument itself becomes the shared instance.
            return model;
        }
    }
}
