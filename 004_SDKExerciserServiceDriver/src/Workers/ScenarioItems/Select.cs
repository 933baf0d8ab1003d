/*
 * For map objects, selects values in one layer by building the layer's hypercube path from
 * Dimension, which serves here as the layer key. All other object types keep the SelectRandom
 * behaviour.
 */
using System;
using System.Security;
using SDKExerciserService.Driver.Common;
using Qlik.Engine;
using Qlik.Sense.Client.Visualizations;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    public class Select : SelectRandom
    {
        protected override void DoSelection(SelectionContext context)
        {
            if (context.ObjectType == "map") 
            {
                var layer = Dimension;
                context.SelectionObjectPath = "/gaLayers/" + layer + "/qHyperCubeDef";
                // The path in the selection call carries a /qUndoExclude prefix that
                // SelectionObjectPath lacks.
                context.SelectionFunc = selectionContext => selectionContext.Object.SelectHyperCubeValuesAsync("/qUndoExclude/gaLayers/" + layer + "/qHyperCubeDef", 0, selectionContext.SelectPos, true);
                PerformSelection(context);
            } 
            else
            {
                base.DoSelection(context);
            }
            
        }
    }
}
