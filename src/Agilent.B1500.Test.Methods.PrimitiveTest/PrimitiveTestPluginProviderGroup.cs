/*
 * Names a group of plugin socket providers split into two arrays: natives, which are returned by
 * GetProviderList, and importables, which alone answer component and keyword lookups. The
 * constructor stamps the same keyword prefix on every provider in both arrays, so they share it
 * from construction on.
 */
using System;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Scripting.Program.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public abstract class PrimitiveTestPluginProviderGroup : AutoMarshalByRefObject, IDefaultProgramComponentProviderGroup
    {
        /// <summary>
        /// Keeps the caller's arrays by reference rather than copying them, so later changes to
        /// those arrays show through this group.
        /// </summary>
        protected PrimitiveTestPluginProviderGroup(string name, PluginSocketProvider[] natives, PluginSocketProvider[] importables)
        {
            #region Precondition Checks

            Throw.ForNull(name);

            Throw.ForNull(natives);

            Throw.ForNull(importables);

            #endregion

            this.name = name;
            this.natives = natives;
            this.importables = importables;

            foreach (var provider in natives)
            {
                provider.KeywordPrefix = "Primitive Test";
            }

            foreach (var provider in importables)
            {
                provider.KeywordPrefix = "Primitive Test";
            }
        }

        #region IDefaultProgramComponentProviderGroup members

        string IProgramComponentProviderGroup.Name
        {
            get { return name; }
        }

        /// <summary>
        /// Only importables are consulted; returns true at the first provider that claims the
        /// component.
        /// </summary>
        bool IProgramComponentProviderGroup.HasProgramComponentProvider(IProgramComponent component)
        {
            for (int i = 0; i < importables.Length; ++i)
            {
                if (importables[i].IsProgramComponentProvider(component))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keyword lookup reuses the private search, so native providers are never matched here
        /// either.
        /// </summary>
        bool IProgramComponentProviderGroup.HasProgramComponentProvider(string providerKeyword)
        {
            return GetProgramComponentProvider(providerKeyword) != null ? true : false;
        }

        IProgramComponentProvider IProgramComponentProviderGroup.GetProgramComponentProvider(string providerKeyword)
        {
            return GetProgramComponentProvider(providerKeyword);
        }

        IProgramComponentProvider[] IDefaultProgramComponentProviderGroup.GetProviderList()
        {
            // Returns a fresh array so callers cannot replace entries in natives, though the
            // elements are the same provider objects.
            IProgramComponentProvider[] providerList = new IProgramComponentProvider[this.natives.Length];
            this.natives.CopyTo(providerList, 0);

            return providerList;
        }

        #endregion

        /// <summary>
        /// Linear search using string equality on Keyword; the first match wins and null means no
        /// importable has that keyword.
        /// </summary>
        private IProgramComponentProvider GetProgramComponentProvider(string providerKeyword)
        {
            foreach (var provider in importables)
            {
                if (provider.Keyword == providerKeyword)
                {
                    return provider;
                }
            }

            return null;
        }

        private string name;
        private PluginSocketProvider[] natives;
        private PluginSocketProvider[] importables;
    }
}
