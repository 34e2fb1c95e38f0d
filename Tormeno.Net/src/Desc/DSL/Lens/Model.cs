using System;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc.DSL.Lens
{
    /// <summary>
    /// Layout options of a lens model: the smallest node, the padding inside a node and the
    /// spacing between nodes (world units), the top padding as a share of the padding (room for a
    /// caption), and whether nodes of other layers are drawn apart.
    /// </summary>
    public class ModelOption
    {
        public iSize2 MinSize { get; set; } = new Size(40, 24);
        public int Padding { get; set; } = 4;
        public int Spacing { get; set; } = 4;
        public double TopDownPaddingRation { get; set; } = 3;
        public bool SplitByLayerOnRender { get; set; }
    }

    /// <summary>
    /// What the nodes of a lens tree share: the view (top, side, front), the layout options, the
    /// style resolver of the view and the log of description errors.
    /// </summary>
    public class Model
    {
        public Model(iStyleResolver style_resolver = null, eViewMode view_mode = eViewMode.Top, ModelOption options = null)
        {
            StyleResolver = style_resolver;
            ViewMode = view_mode;
            Options = options ?? new ModelOption();
            ExceptionLog = new ExceptionLog();
        }

        public eViewMode ViewMode { get; set; }
        public ModelOption Options { get; }
        public iStyleResolver StyleResolver { get; set; }
        public iExceptionLog<Exception> ExceptionLog { get; }

        /// <summary>
        /// The lens tree of the symbol the model was built from (see fromSymbol).
        /// </summary>
        public LensNode Root { get; private set; }

        /// <summary>
        /// Builds the lens tree of a symbol (references taken from the symbol's library) and
        /// initialises it under a new model; description errors go to the model's ExceptionLog.
        /// </summary>
        public static Model fromSymbol(Symbol.iSymbol symbol, ModelOption options = null, iStyleResolver style_resolver = null, eViewMode view_mode = eViewMode.Top)
        {
            var model = new Model(style_resolver, view_mode, options);
            var inst = new Symbol.SymbolInstantiator<LensNode>(symbol.Library, type => new LensNode(type));
            model.Root = inst.instantiate(symbol);
            model.Root.init(model);
            return model;
        }
    }
}
