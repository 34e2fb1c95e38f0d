/*
 * Splits a ComplexInfo's device list into three kit view models and merges them back into one
 * list. The constructor builds Kit1, Kit2 and a common kit that share one DirectionViewModel, then
 * adds them to an all-active conductor so all three are activated together. UpdateValues clears
 * every kit and sends each item to the kit that its Kit value names. SerializeTo rebuilds
 * par.Items from scratch and stamps each device with the kit it came from.
 */
namespace ElbeBex.Cpx
{
    using System.Linq;

    using ElbeBex.Core.Extentions;
    using ElbeBex.UrbNet;

    using Caliburn.Micro;

    public class ComplexViewModel : Conductor<KitViewModel>.Collection.AllActive
    {
        /// <summary>
        /// One instance is passed to all three kits; SetAll(true) runs on it only after all three
        /// hold it.
        /// </summary>
        private readonly DirectionViewModel _commonDirections = new DirectionViewModel(false);

        public ComplexViewModel(DeviceTypeInfo[] deviceTypes)
        {
            this.Kit1 = new KitViewModel(this._commonDirections, KitTypeEnum.Kit1, deviceTypes) { DisplayName = RS.ComplexViewModel_ComplexViewModel_Kit1 };
            this.Kit2 = new KitViewModel(this._commonDirections, KitTypeEnum.Kit2, deviceTypes) { DisplayName = RS.ComplexViewModel_ComplexViewModel_Kit2 };
            this.Kit3 = new KitViewModel(this._commonDirections, KitTypeEnum.Common, deviceTypes) { DisplayName = RS.ComplexViewModel_ComplexViewModel_noKit };
            this._commonDirections.SetAll(true);

            this.Items.Add(this.Kit1);
            this.Items.Add(this.Kit2);
            this.Items.Add(this.Kit3);
        }

        public KitViewModel Kit1 { get; set; }
        public KitViewModel Kit2 { get; set; }
        public KitViewModel Kit3 { get; set; }

        public void UpdateValues(ComplexInfo par)
        {
            this.Kit1.Items.Clear();
            this.Kit2.Items.Clear();
            this.Kit3.Items.Clear();

            // An item whose Kit matches none of these three values is added to no kit, so the next
            // SerializeTo leaves it out of par.Items.
            par.Items.Where(b => b.Kit.Value == KitTypeEnum.Kit1).ForEach(b => this.Kit1.AddDevice(b));
            par.Items.Where(b => b.Kit.Value == KitTypeEnum.Kit2).ForEach(b => this.Kit2.AddDevice(b));
            par.Items.Where(b => b.Kit.Value == KitTypeEnum.Common).ForEach(b => this.Kit3.AddDevice(b));
        }

        public void SerializeTo(ComplexInfo par)
        {
            // After the clear, the kit lists are the only source of par.Items, which are written
            // in the order Kit1, then Kit2, then the common kit.
            par.Items.Clear();

            foreach (var unitViewModel in this.Kit1.Items)
            {
                var device = new ComplexItem();
                unitViewModel.SerializeTo(device);
                // Kit is set after the unit's own SerializeTo runs, so it replaces any Kit value
                // that call wrote.
                device.Kit.Value = KitTypeEnum.Kit1;
                par.Items.Add(device);
            }
            
            foreach (var unitViewModel in this.Kit2.Items)
            {
                var device = new ComplexItem();
                unitViewModel.SerializeTo(device);
                device.Kit.Value = KitTypeEnum.Kit2;
                par.Items.Add(device);
            }

            foreach (var unitViewModel in this.Kit3.Items)
            {
                var device = new ComplexItem();
                unitViewModel.SerializeTo(device);
                device.Kit.Value = KitTypeEnum.Common;
                par.Items.Add(device);
            }
        }
    }
}
