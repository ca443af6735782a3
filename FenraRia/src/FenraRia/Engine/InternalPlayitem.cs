/*
 * Represents a playlist entry that refers to no file: Type reports Internal and IsFilePlayitem is
 * false. Its kind is kept in InternalPlayitemType, which the constructor sets to VideOff until a
 * caller changes it.
 */
using System;


namespace FenraRia.Engine
{
    public class InternalPlayitem : Playitem
    {
        //----- Properties -----

        public override PlayitemType Type
        {
            get { return PlayitemType.Internal; }
        }

        public override bool IsFilePlayitem
        {
            get { return false; }
        }


        public InternalPlayitemType InternalPlayitemType
        {
            get { return m_InternalPlayitemType; }
            set { m_InternalPlayitemType = value; }
        }


        //----- Fields -----

        InternalPlayitemType m_InternalPlayitemType;


        //----- Methods -----

        public InternalPlayitem(Playlist owner) :
            base(owner)
        {
            m_InternalPlayitemType = InternalPlayitemType.VideOff;
        }

        public static bool DeviceSupported(FenraRia.DeviceType DeviceType)
        {
            // Every device type is accepted; the argument is not consulted.
            return (true);
        }
    }

}
