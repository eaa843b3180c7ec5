/*
 * Avatar data for the typed actor hierarchy, with the same age, weight, height, birthday, sex and
 * name fields as AAvatarBase, each behind a plain property with no checks. It differs in that the
 * controlled state is not serialized and IsControlled is virtual, so subclasses can react when
 * control changes.
 */
using Sports.Actor;
using UnityEngine;

namespace Sports.Avatar
{
    public abstract class AAvatarTyped<RealType, AvatarInterface, AvatarComponentInterface> : AActorTyped<RealType, AvatarInterface, AvatarComponentInterface>, IActorBase, IAvatar where RealType : AAvatarTyped<RealType, AvatarInterface, AvatarComponentInterface>, AvatarInterface where AvatarInterface : IActorBase, IAvatar where AvatarComponentInterface : IActorComponent
    {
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

        /// <summary>
        /// Without SerializeField this protected field is not saved by Unity, so the controlled
        /// state starts false on each load rather than coming from the scene.
        /// </summary>
        protected bool m_IsControlled;

        [SerializeField]
        protected bool m_Male = true;
        [SerializeField]
        protected string m_AvatarName = string.Empty;

        protected AAvatarTyped()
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
        /// An override that skips the base setter leaves m_IsControlled unchanged, so the base
        /// getter keeps returning the old value.
        /// </summary>
        public virtual bool IsControlled
        {
            get { return m_IsControlled; }
            set { m_IsControlled = value; }
        }
    }
}
