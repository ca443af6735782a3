/*
 * Keeps a schedule's layouts and each layout's screen regions, keyed by Guid. A LayoutPool belongs
 * to a Schedule, a Layout to a LayoutPool and a Region to a Layout. Removal walks back up that
 * chain to the schedule's timeslots so that a layout or region still used by a timeslot is kept.
 * Region geometry is held in pixels, and resizing a layout rescales every region by its ratios to
 * the old size.
 */
using System;
using System.Collections.Generic;

namespace ZennoLix.Panda.Task
{
	public class LayoutPool
	{
		private Schedule m_Owner;
		public Schedule Owner
		{
			get { return m_Owner; }
		}

		private Guid m_UUID = Guid.Empty;
		
		/// <summary>
		/// Layouts are keyed by UUID. Layouts returns a copy, so callers who change that list do
		/// not change the pool.
		/// </summary>
		private Dictionary<Guid, Layout> m_LayoutMap = new Dictionary<Guid, Layout>();
		public List<Layout> Layouts
		{
			get { return new List<Layout>(m_LayoutMap.Values); }

		}
		public LayoutPool(Schedule owner)
		{
			m_Owner = owner;
		}

		/// <summary>
		/// Creates a layout with a fresh random Guid and registers it in the pool.
		/// </summary>
		public Layout NewLayout()
		{
			Layout layout = new Layout(this);
			m_LayoutMap.Add(layout.UUID, layout);
			return layout;
		}
		/// <summary>
		/// Reuses the given Guid; Dictionary.Add throws ArgumentException if that Guid is already
		/// registered.
		/// </summary>
		public Layout RegisterLayout(Guid uuid)
		{
			Layout layout = new Layout(this, uuid);
			m_LayoutMap.Add(layout.UUID, layout);
			return layout;
		}
		public Layout SelectLayout(Guid uuid)
		{
			if (m_LayoutMap.ContainsKey(uuid) == false)
				return null;
			else
				return m_LayoutMap[uuid];
		}

		/// <summary>
		/// Removes the layout only when no timeslot in the owning schedule points to it; otherwise
		/// the call does nothing and gives no sign of it.
		/// </summary>
		public void RemoveLayout(Layout del)
		{
			bool bLayoutUsed = false;
			foreach (var timeSlot in m_Owner.TimeslotPool.TimeslotList)
			{
				if (timeSlot.Layout.UUID == del.UUID)
				{
					bLayoutUsed = true;
					break;
				}
			}

			if (bLayoutUsed == false)
				m_LayoutMap.Remove(del.UUID);
		}
	}

	public class Layout
	{
		private LayoutPool m_Owner;
		public LayoutPool Owner
		{
			get { return m_Owner; }
		}
		/* layout settings */
		private Guid m_UUID = Guid.Empty;
		public Guid UUID
		{
			get { return m_UUID; }
		}

		public static System.Drawing.Size R1280x720
		{
			get { return new System.Drawing.Size(1280, 720); }
		}

		public static System.Drawing.Size R1600x1200
		{
			get { return new System.Drawing.Size(1600, 1200); }
		}
		/// <summary>
		/// New layouts start at 1280x720.
		/// </summary>
		private System.Drawing.Size m_Size = R1280x720;
		public System.Drawing.Size Size
		{
			get { return m_Size; }
			set
			{
				// Region ratios are read while m_Size still holds the old size, so m_Size must be
				// assigned last. For example, a region at x 320 and width 640 in 1280x720 has
				// XRatio 0.25 and WidthRatio 0.5; resizing to 1600x1200 puts it at x 400 with
				// width 800. Math.Round rounds halves to even.
				List<Region> regions = new List<Region>(m_RegionMap.Values);
				for (int i = 0; i < regions.Count; ++i)
				{
					regions[i].Location = new System.Drawing.Point((int)Math.Round(value.Width * regions[i].XRatio), (int)Math.Round(value.Height * regions[i].YRatio));
					regions[i].Size = new System.Drawing.Size((int)Math.Round(value.Width * regions[i].WidthRatio), (int)Math.Round(value.Height * regions[i].HeightRatio));
				}
				m_Size = value;
			}
		}

		/// <summary>
		/// Degrees the player turns the screen; the size stays as the author sees it.
		/// </summary>
		private int m_ScreenRotation = 0;
		public int ScreenRotation
		{
			get { return m_ScreenRotation; }
			set { m_ScreenRotation = value; }
		}

		/// <summary>
		/// Regions are keyed by UUID; Regions returns a copy, like LayoutPool.Layouts.
		/// </summary>
		private Dictionary<Guid, Region> m_RegionMap = new Dictionary<Guid, Region>();
		public List<Region> Regions
		{
			get { return new List<Region>(m_RegionMap.Values); }
		}

		/* constructor */
		public Layout(LayoutPool owner)
		{
			m_Owner = owner;
			m_UUID = Guid.NewGuid();
		}
		public Layout(LayoutPool owner, Guid uuid)
		{
			m_Owner = owner;
			m_UUID = uuid;
		}

		/* common action methods */
		public Region RegisterRegion(Guid uuid, int x, int y, int width, int height)
		{
			// Keeps the caller's Guid; a Guid already present makes Dictionary.Add throw.
			Region region = new Region(this, uuid, x, y, width, height);
			m_RegionMap.Add(uuid, region);
			return region;
		}

		/// <summary>
		/// Finds or creates the region that covers the whole current layout size.
		/// </summary>
		public Region SelectRegionFullScreen()
		{
			return SelectRegion(0, 0, m_Size.Width, m_Size.Height);
		}

		public Region SelectRegion(Guid UUID)
		{
			if (m_RegionMap.ContainsKey(UUID) == false)
				return null;
			else
				return m_RegionMap[UUID];
		}

		/// <summary>
		/// Finds or creates a region by exact pixel geometry. The first region with the same
		/// location and size is returned; otherwise a new one with a random Guid is added.
		/// </summary>
		public Region SelectRegion(int x, int y, int width, int height)
		{
			foreach (Region v in m_RegionMap.Values)
				if (v.Location.X == x && v.Location.Y == y && v.Size.Width == width && v.Size.Height == height)
					return v;
			var region = new Region(this, x, y, width, height);
			m_RegionMap.Add(region.UUID, region);
			return region;
		}

		public void RemoveRegion(Region region)
		{
			RemoveRegion(region.Location.X, region.Location.Y, region.Size.Width, region.Size.Height);
		}

		/// <summary>
		/// When several regions share the same geometry, the last one found is the one removed,
		/// because the loop does not stop at a match.
		/// </summary>
		public void RemoveRegion(int x, int y, int width, int height)
		{
			Guid UUID = Guid.Empty;

			foreach (Region v in m_RegionMap.Values)
				if (v.Location.X == x && v.Location.Y == y && v.Size.Width == width && v.Size.Height == height)
					UUID = v.UUID;

			if (UUID != Guid.Empty)
			{
				// A region referenced by any child of any timeslot in the schedule is kept, and
				// the method returns without removing it.
				foreach (var timeSlot in m_Owner.Owner.TimeslotPool.TimeslotList)
				{
					foreach (var timeslotChild in timeSlot.ChildsCopy)
					{
						if (timeslotChild.Region.UUID == UUID)
							return;
					}
				}

				m_RegionMap.Remove(UUID);
			}
		}
	}

	public class Region
	{
		/* region setting */
		private Guid m_UUID = Guid.Empty;
		public Guid UUID
		{
			get { return m_UUID; }
		}
		private Layout m_Owner;
		public Layout Owner
		{
			get { return m_Owner; }
		}


		private int m_Zidx = 0;
		public int ZIndex
		{
			get { return m_Zidx; }
			set { m_Zidx = value; }
		}



		/// <summary>
		/// The ratios give position and size as fractions of the owning layout. With no owner, or a
		/// zero or negative layout dimension, they are 0, which a later layout resize turns into 0
		/// pixels.
		/// </summary>
		public double XRatio
		{
			get { return (m_Owner == null || m_Owner.Size.Width <= 0) ? 0 : (double)m_Location.X / (double)m_Owner.Size.Width; }
		}
		public double YRatio
		{
			get { return (m_Owner == null || m_Owner.Size.Height <= 0) ? 0 : (double)m_Location.Y / (double)m_Owner.Size.Height; }
		}
		public double WidthRatio
		{
			get { return (m_Owner == null || m_Owner.Size.Width <= 0) ? 0 : (double)m_Size.Width / (double)m_Owner.Size.Width; }
		}
		public double HeightRatio
		{
			get { return (m_Owner == null || m_Owner.Size.Height <= 0) ? 0 : (double)m_Size.Height / (double)m_Owner.Size.Height; }
		}

		private System.Drawing.Size m_Size = System.Drawing.Size.Empty;
		public System.Drawing.Size Size
		{
			get { return m_Size; }
			set { m_Size = value; }
		}

		/// <summary>
		/// Volume of the region's audio, from 0 (mute) to 1.0 (full).
		/// </summary>
		private double m_SoundLevel = 1.0;
		public double SoundLevel
		{
			get { return m_SoundLevel; }
			set { m_SoundLevel = value; }
		}

		private System.Drawing.Point m_Location = System.Drawing.Point.Empty;
		public System.Drawing.Point Location
		{
			get { return m_Location; }
			set { m_Location = value; }
		}

		private Dictionary<string, string> m_Metas = new Dictionary<string, string>();
		/// <summary>
		/// Metas returns the live dictionary rather than a copy, so callers' edits change the
		/// region.
		/// </summary>
		public Dictionary<string, string> Metas
		{
			get { return m_Metas; }
		}

		/* constructors */
		public Region(Layout owner, int x, int y, int width, int height)
		{
			_init_region(owner, Guid.NewGuid(), x, y, width, height);
		}
		public Region(Layout owner, Guid uuid, int x, int y, int width, int height)
		{
			_init_region(owner, uuid, x, y, width, height);
		}
		private void _init_region(Layout owner, Guid uuid, int x, int y, int width, int height)
		{
			m_Owner = owner;
			m_UUID = uuid;
			m_Location = new System.Drawing.Point(x, y);
			m_Size = new System.Drawing.Size(width, height);
		}

		/* common action methods */
		public void SetMetaValue(string name, string value)
		{
			try
			{
				// Indexer assignment adds a new key or overwrites an existing one.
				m_Metas[name] = value;
			}
			catch
			{
				m_Metas.Add(name, value);
			}
		}

		public string GetMetaValue(string name)
		{
			try
			{
				// A missing name gives an empty string instead of a KeyNotFoundException.
				return m_Metas[name];
			}
			catch
			{
				return string.Empty;
			}
		}
	}
}
