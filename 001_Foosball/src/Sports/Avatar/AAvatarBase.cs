/*
 * Stores an avatar's personal data on top of AActorBase: age, weight, height, birthday, sex, name
 * and whether it is controlled. Each value is exposed through a plain get and set property with no
 * validation.
 */
using Sports.Actor;
using UnityEngine;

namespace Sports.Avatar
{
    public abstract class AAvatarBase<RealType> : AActorBase<RealType>, IActorBase, IAvatar where RealType:AAvatarBase<RealType>, IActorBase, IAvatar
    {
        /// <summary>
        /// SerializeField makes Unity save and show these protected fields; the numeric ones
        /// default to zero when unset.
        /// </summary>
        [SerializeField]
        protected int m_Age;
        /*
         * Measured by european referent, in kg.
         */
        [SerializeField]
        protected double m_Weight;
        [SerializeField]
        protected double m_Height;
        [SerializeField]
        protected int m_Birthday;
        [SerializeField]
        protected bool m_IsControlled;

        /// <summary>
        /// Defaults to true, and the name defaults to an empty string rather than null.
        /// </summary>
        [SerializeField]
        protected bool m_Male = true;
        [SerializeField]
        protected string m_AvatarName = string.Empty;

        protected AAvatarBase():base()
        {
            
        }
        public int Age
        {
            get { return m_Age; }
            set { m_Age = value; }
        }
        public double Weight
        {
            get { return m_Weight; }
            set { m_Weight = value; }
        }

        public double Height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public int Birthday
        {
            get { return m_Birthday; }
            set { m_Birthday = value; }
        }

        public string AvatarName
        {
            get { return m_AvatarName; }
            set { m_AvatarName = value; }
        }

        public bool Male
        {
            get { return m_Male; }
            set { m_Male = value; }
        }

        /// <summary>
        /// Any value is accepted, and nothing here reacts to a change of control.
        /// </summary>
        public bool IsControlled
        {
            get { return m_IsControlled; }
            set { m_IsControlled = value; }
        }
    }
}
