/*
 * Adds a debug interaction to the baby dragon that lets the player pick any dragon type from a
 * one-tab list and apply it at once. The definition builds one picker row per type and stores the
 * enum value itself as the row object. Run reads that object back and passes it to SetDragonType.
 * The interaction is immediate and its test always passes, so it is offered whenever the dragon is
 * clicked.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;

using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Store.Objects
{
    public partial class BabyDragon
    {
        public class DEBUG_SetDragonType : ImmediateInteraction<IActor, BabyDragon>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<IActor, BabyDragon, DEBUG_SetDragonType>
            {
                protected override string GetInteractionName(IActor a, BabyDragon target, InteractionObjectPair interaction)
                {
                    return "DEBUG: Set Dragon Type";
                }

                protected override bool Test(IActor a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    // Only one row can be chosen, so GetSelectedObject in Run yields a single
                    // DragonType.
                    NumSelectableRows = 1;

                    headers = new List<ObjectPicker.HeaderInfo>();
                    listObjs = new List<ObjectPicker.TabInfo>();

                    List<ObjectPicker.RowInfo> toggleRows = new List<ObjectPicker.RowInfo>();

                    List<ObjectPicker.ColumnInfo> toggleColumn;

                    // Enum.GetValues walks every DragonType value, and DragonDefs is indexed by
                    // the cast value, so DragonDefs must hold an entry for each value other than
                    // Total.
                    foreach (DragonType dragontype in Enum.GetValues(typeof(BabyDragon.DragonType)))
                    {
                        if (dragontype == DragonType.Total)
                        {
                            //eg. do not show a dragon-menu-item for this DragonType
                        }
                        else
                        {
                            toggleColumn = new List<ObjectPicker.ColumnInfo>();
                            toggleColumn.Add(new ObjectPicker.TextColumn(Sims3.Store.Objects.BabyDragon.DragonDefs[(int)dragontype].mName));
                            // The row's object is the enum value that Run casts back, while the
                            // row shows only the type's name taken from DragonDefs.
                            ObjectPicker.RowInfo toggleBlack = new ObjectPicker.RowInfo(dragontype, toggleColumn);
                            toggleRows.Add(toggleBlack);
                        }
                    }

                    {
                        string label = "DEBUG Set Dragon Type";
                        headers.Add(new ObjectPicker.HeaderInfo(label, "Ui/Tooltip/ObjectPicker:Name", 256));

                        listObjs.Add(new ObjectPicker.TabInfo("Dragon rows", "Dragon rows", toggleRows));
                    }
                }
            }

            protected override bool Run()
            {
                // The selection is unboxed straight to DragonType, which works because every row
                // object was built from a DragonType.
                Target.SetDragonType((DragonType)this.GetSelectedObject(), false);
                return true;
            }
        }
    }
}
