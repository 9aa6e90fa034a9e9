/*
 * Concrete tag that adds a type definition and a tooltip to TagBase. TypeDefinition exposes the
 * same instance read-only through its interface, while TypeDefinitionModel lets code in this
 * assembly replace it.
 */
using System;
using BrasaRio.Services.Abstracts.Tags;

namespace BrasaRio.Services.Models.Administration.Tags
{
    public class Tag : TagBase, ITag
    {
        private TypeDefinition typeDefinition = new TypeDefinition();


        public ITypeDefinition TypeDefinition => typeDefinition;

        public TypeDefinition TypeDefinitionModel
        {
            get => typeDefinition;
            // Null is rejected, so TypeDefinition never returns null.
            internal set => typeDefinition = value ?? throw new ArgumentNullException(nameof(TypeDefinition));
        }

        public string Tooltip { get; set; }
    }
}
