/*
 * Builds up to three kits of per-direction Unit nodes for one Instance from a CPX units
 * description, and routes devices into those units. rebuild asks the device's CPX client interface
 * for "items" asynchronously. When a complex profile matches the card's CID, rebuild also applies
 * the profile's units at once. Either result goes to updateComplexItem, which reconciles each Kit
 * and sets isComplex. Each Kit keeps units indexed by direction and adds or drops them to match
 * the latest list. sieve offers a device to Kit1, then Kit2, then Common.
 */
using System;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Service.Infra {
    using Tormeno.Net.Driver.CPX;
    using Desc.Profile;
    using FrontEnd;

	public class ComplexLayout : iComplex, Log.iLogger {
		/// <summary>
		/// Created on the first non-null update; index 0 is Kit1, 1 is Kit2 and 2 is Common.
		/// </summary>
		private Kit[] kits;
		public ComplexLayout(Instance host) {
			this.Logger = host.Logger;
			this.Host = host;
			this.isComplex = false;
		}

		public Instance Host { get; private set; }
		public Log.iLogNode Logger { get; private set; }

		public bool isComplex { get; private set; }

		public Units UnitsPattern { get; private set; }
        /// <summary>
        /// True while a CPX items request is outstanding; both the success and failure callbacks
        /// reset it.
        /// </summary>
        bool in_request;

		public void clear() {
			this.UnitsPattern = null;
			this.isComplex = false;
			if(kits != null) {
				// clear drops each kit's group and units but keeps the Kit objects for reuse.
				kits[0].clear();
				kits[1].clear();
				kits[2].clear();
			}
		}

		public void rebuild(Tormeno.Net.iRemoteDevice dev) {
			// Reset first; it becomes true again only when updateComplexItem finds at least one
			// unit.
			this.isComplex = false;
            if (dev.Description != null && dev.Description.getInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.Cpx))!=null) {
                // While a request is outstanding the whole rebuild returns early, and the profile
                // step below is skipped too.
                if (in_request) return;
                var client = ((iRemoteDevice)dev).getClientInterface(
                        WellKnownStuff.getInterfaceID(WellKnownInterface.Cpx),
                        (iLocalDevice)dev.Map.Net.MasterHub,
                        (iUser)SystemUser.Instance);
                if (client != null) {
                    // The reply is parsed into a fresh Units; a parse failure is logged and leaves
                    // the current layout as it was.
                    var req = client.get("items",(h,value, tag) => {
                        in_request = false;
                        var u = new Units();
                        try {
                            u.load(value);
                        } catch(Exception ex) {
                            this.Host.Logger.write(this, eLogType.Warn, "update CPX.items failed with exception:" + ex);
                            return;
                        }
                        updateComplexItem(u);
                    }, (h, side, rc, tag) => {
                        in_request = false;
                        this.Host.Logger.write(this, eLogType.Warn, "update CPX.items failed with rc:" + rc);
                    });
                    // The flag is raised only when a request object was actually created and sent.
                    if(req!=null) {
                        req.send();
                        in_request = true;
                    }
                }
                // The profile is consulted whether or not a request was sent, so a matching
                // profile lays out units at once and a later CPX reply updates the layout again.
                var pc = ProfileManager.Instance.getProfile<ComplexProfileManager>();
                if(pc!=null) {
                    var prof = pc.getByCID(dev.Card.CID);
                    if(prof!=null) {
                        if(prof.ParseException == null) {
                            this.UnitsPattern = new Units();
                            updateComplexItem(prof.Data.Units);
                        } else {
                            this.Host.Logger.write(this, eLogType.Warn, "update CPX.items failed with profile exception:" + prof.ParseException);
                        }
                        return;
                    }
                }
            } else {
                // A device without a CPX interface clears the layout.
                updateComplexItem(null);
            }
		}

		public Instance sieve(Tormeno.Net.iRemoteDevice dev) {
			// Before the first update there are no kits, so no device is claimed.
			if (this.kits == null) return null;
			var r = this.kits[0].sieve(dev);
			if (r != null) return r;
			r = this.kits[1].sieve(dev);
			if (r != null) return r;
			r = this.kits[2].sieve(dev);
			return r;
		}

		public void free() {
			if(this.kits != null) {
				this.kits[0].free();
				this.kits[1].free();
				this.kits[2].free();
			}
		}

        private void updateComplexItem(Units units = null) {
			if (units==null) {
				this.clear();
				return;
			}
			if (this.kits == null) {
				// Kit1 and Kit2 units go into their own folder groups; Common units are added
				// directly under the host Instance.
				this.kits = new Kit[3];
				this.kits[0] = new Kit(this, eKit.Kit1, true);
				this.kits[1] = new Kit(this, eKit.Kit2, true);
				this.kits[2] = new Kit(this, eKit.Common, false);//common группу всегда устанавливаем напрямую
			}
			int ucount = 0;
			// ucount sums the units matched across all kits; for example, 2 Common plus 3 Kit1
			// entries give 5, and isComplex becomes true.
			ucount += this.kits[2].update(units);
			ucount += this.kits[1].update(units);
			ucount += this.kits[0].update(units);
			this.isComplex = ucount != 0;
            // UnitsPattern is refreshed from the list that was just applied.
            if (this.UnitsPattern == null) this.UnitsPattern = new Units();
            this.UnitsPattern.copyFromWithTitleSafe(units);
		}
	}

	public class Kit : Log.iLogger{
		InfraNode parent_node;
		/// <summary>
		/// Indexed by Direction, so directions must be in 0..15 to fit this array and the bit mask
		/// in update.
		/// </summary>
		Unit[] units_map = new Unit[16];

		public Kit(ComplexLayout host, eKit kit, bool use_group) {
			this.Host = host;
            this.KitID = kit;
			this.Logger = host.Logger;
			// With use_group, units go into a titled Group that update attaches to the host only
			// once units exist; otherwise they attach directly to the host Instance.
			if (use_group) {
                var loc = this.Host.Host.getLocaliseService();
                this.Group = new Group(host.Logger) {
                    Name = this.KitID.ToString(),
                    Title = this.KitID == eKit.Common ? loc.KitC : this.KitID == eKit.Kit1 ? loc.Kit1 : loc.Kit2,
                    Glyph = Infrastructure.DefaultKitGlyph,
                    DropTimeout = -1
                };
                parent_node = this.Group;
            } else parent_node = host.Host;
		}
		public ComplexLayout Host { get; private set; }
		public Group Group { get; private set; }
		public eKit KitID { get; private set; }
		public Log.iLogNode Logger { get; private set; }

		public void clear() {
            if (this.Group != null) this.Group.drop();
            for (int i = 0; i < 16; i++) {
                if (this.units_map[i] != null) {
                    this.units_map[i].drop();
                    this.units_map[i] = null;
                }
            }
		}
		public void free() {
            if (this.Group != null) this.Group.free();
            for (int i = 0; i < 16; i++) if (this.units_map[i] != null) this.units_map[i].free();
		}
		/// <summary>
		/// Each entry with this KitID marks its direction in uset and gets a Unit if the slot is
		/// empty; a non-empty title is copied to the unit's preset.
		/// </summary>
		public int update(Units units) {
			int ucount = 0;
			int uset = 0;
            foreach (var u in units.Items) {
                if (u.Kit != this.KitID) continue;
                ucount++;
                int di = u.Direction;
                uset |= 1 << di;
                var localu = this.units_map[di];
                if (localu == null) {
                    localu = new Unit(this, di);
                    this.units_map[di] = localu;
                    parent_node.addLast(localu);
                }
                if(!string.IsNullOrEmpty(u.Title)) {
                    localu.Preset.Title = u.Title;
                }
            }
            // Example: directions 1 and 3 give uset 0b1010; after inversion every other occupied
            // slot is dropped and cleared.
            uset = ~uset;
            for(int i = 0; i < 16; i++) {
                if((uset & (1 << i))!=0 && this.units_map[i]!=null) {
                    this.units_map[i].drop();this.units_map[i] = null;
                }
            }
            // The group is dropped when no units match, and it is re-added to the host when units
            // appear while it is detached.
            if(this.Group!=null) {
                if (ucount == 0) this.Group.drop();
                else if (this.Group.Parent == null) this.Host.Host.add(this.Group);
            }
			return ucount;
		}
		public Instance sieve(Tormeno.Net.iRemoteDevice dev) {
			// Units claim devices only once the host Instance itself has a device.
			if (Host.Host.Device == null) return null;
			foreach(var u in units_map) {
				// Empty slots are skipped, and the first unit whose target path matches wins.
				var r = u?.sieve(dev);
				if (r != null) return r as Instance;
			}
			return null;
        }
        public override string ToString() {
            return this.KitID.ToString();
        }
    }

    /// <summary>
    /// Это просто вариация instance для читабельности кода. В результате это тот же дочерний instance
    /// родителя. Но это уже пользовательский интерфейс.
    /// </summary>
    public class Unit : Instance {
        /// <summary>
        /// TargetPath is the host's virtual path with the direction appended; for direction 2 the
        /// unit claims only a device whose VirtualPath equals the host path plus 2.
        /// </summary>
        public Unit(Kit kit, int direction):base(kit.Logger) {
            this.Kit = kit;
            this.Direction = direction;
            this.TargetPath = this.Kit.Host.Host.VirtualPath.clone();
            this.TargetPath.push_back(direction);
            this.DropTimeout = -1;
            this.Preset = new PredefinedAttribute();
            this.Preset.Name = this.Kit.Host.Host.getLocaliseService().Unit + direction;
        }
        public Kit Kit { get; }
        public int Direction { get; }
        public NetPath TargetPath { get; }
        public override InfraNode sieve(Tormeno.Net.iRemoteDevice dev) {
            // A match binds the device to this unit and returns the unit itself.
            if (!dev.VirtualPath.Equals(this.TargetPath)) return null;
            this.Device = dev;
            return this;
        }
    }
}
