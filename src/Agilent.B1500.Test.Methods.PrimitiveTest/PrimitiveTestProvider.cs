/*
 * Base for objects that describe one kind of primitive test, wrap its profile and create setups
 * for it. Name and Description come from the profile. Providers are ordered, compared and hashed
 * by Name alone, so two providers with the same name are equal. The class derives from
 * AutoMarshalByRefObject, and Clone returns the same instance.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public abstract class PrimitiveTestProvider : AutoMarshalByRefObject, IPrimitiveTestDescriptor
    {
        private PrimitiveTestProfile profile;
        public abstract PrimitiveTestSetup CreateSetup();
        public abstract PrimitiveTestSetup CreateSetup(Transport.PrimitiveTestSetup package);

        protected PrimitiveTestProvider(PrimitiveTestProfile profile)
        {
            // The profile is required and is not replaced afterwards.
            Throw.ForNull(profile);
            this.profile = profile;
        }

        public string Name
        {
            get { return this.profile.Name; }
        }

        public string Description
        {
            get { return this.profile.Description; }
        }

        /// <summary>
        /// Primitive test providers supply no tag.
        /// </summary>
        public string Tag
        {
            get { return null; }
        }

        IPrimitiveTestProfile IPrimitiveTestDescriptor.Profile
        {
            get { return this.profile; }
        }

        public PrimitiveTestProfile Profile
        {
            get { return this.profile; }
        }

        public virtual object Clone()
        {
            return this;
        }

        /// <summary>
        /// Orders by Name with string comparison. A null or non-provider argument makes the cast
        /// yield null, and the resulting NullReferenceException is turned into ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            try
            {
                return this.Name.CompareTo((obj as PrimitiveTestProvider).Name);
            }
            catch (NullReferenceException)
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// True only when CompareTo reports equal names; any exception, such as for a null or
        /// foreign object, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                return this.CompareTo(obj) == 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Hashes Name so that providers equal under Equals hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
    }
}
