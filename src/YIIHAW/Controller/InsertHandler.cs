/*
 * Copies methods, properties, fields, events and whole types from an aspect assembly into a target
 * assembly with Mono.Cecil, driven by one pointcut statement (Insert) at a time and run in two
 * passes. ProcessStatement finds the named construct in the aspect assembly, then walks the target
 * types that match the statement and hands each one to a per-kind inserter. The first pass creates
 * empty or cloned definitions, adds them to the target and registers aspect-to-copy pairs in the
 * local (per target type) and global mappers. The second pass looks those copies up again, points
 * their types at the target assembly, copies attributes and lets Weaver.Introduction fill in
 * method bodies. Second-pass lookups therefore need the first pass to have run already, both for
 * the same statement and for any statement that introduces a type used elsewhere.
 */
using System;
using System.Collections.Generic;
using YIIHAW.Weaver;
using YIIHAW.Pointcut;
using Mono.Cecil;
using YIIHAW.Exceptions;
using YIIHAW.Output;

namespace YIIHAW.Controller
{
    /// <summary>
    /// Every pass of every statement reads and writes the same mapper collections, so the order in
    /// which statements and passes are processed decides what the lookups can find.
    /// </summary>
    public class InsertHandler
    {
        #region Fields
        /// <summary>
        /// Source of the constructs to insert; it is only searched, never changed.
        /// </summary>
        private AssemblyDefinition _aspectAssembly;
        /// <summary>
        /// Assembly that receives the copies; its MainModule type list is walked and extended.
        /// </summary>
        private AssemblyDefinition _targetAssembly;
        /// <summary>
        /// Maps (target type, aspect member) to the copy made in that target type, so one aspect
        /// member inserted into several classes keeps one copy per class.
        /// </summary>
        private LocalMapperCollection _localMaps;
        /// <summary>
        /// Maps aspect members and types to their copies without regard to the receiving type. Its
        /// Types values also mark the types this handler introduced, which the member inserters
        /// skip.
        /// </summary>
        private GlobalMapperCollection _globalMaps;
        /// <summary>
        /// Does the body and attribute copying that this class leaves to the weaver.
        /// </summary>
        private Weaver.Introduction _weaver;
        #endregion

        #region Constructors
        /// <summary>
        /// The mapper collections come from the caller and are filled in place, so the caller sees
        /// every entry registered here.
        /// </summary>
        public InsertHandler(AssemblyDefinition aspectAssembly, AssemblyDefinition targetAssembly, LocalMapperCollection localMaps, GlobalMapperCollection globalMaps)
        {
            _localMaps = localMaps;
            _globalMaps = globalMaps;
            _aspectAssembly = aspectAssembly;
            _targetAssembly = targetAssembly;
            _weaver = new Weaver.Introduction();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Each Find call throws ConstructNotFoundException before anything is inserted, so a
        /// statement that names nothing leaves the target unchanged. An InsertType value not listed
        /// in the switch is silently ignored. Only direct method statements pass addToOutput as
        /// true; accessors reached through properties and events pass false.
        /// </summary>
        public void ProcessStatement(Insert insert, Boolean firstPass)
        {
            switch (insert.InsertType)
            {
                case InsertTypeEnum.Method:
                    MethodDefinition method = FindMethod(insert);
                    InsertAspectMethod(method, insert, firstPass, true);
                    break;
                case InsertTypeEnum.Property:
                    PropertyDefinition property = FindProperty(insert);
                    InsertAspectProperty(property, insert, firstPass);
                    break;
                case InsertTypeEnum.Field:
                    FieldDefinition field = FindField(insert);
                    InsertAspectField(field, insert, firstPass);
                    break;
                case InsertTypeEnum.Type:
                    TypeDefinition type = FindType(insert);
                    InsertAspectType(type, insert, firstPass);
                    break;
                case InsertTypeEnum.Event:
                    EventDefinition @event = FindEvent(insert);
                    InsertAspectEvent(@event, insert, firstPass);
                    break;
            }
        }
        #endregion

        #region Private inserters: Event
        /// <summary>
        /// Events are inserted only into non-interface target types that match TargetType and were
        /// not introduced by this handler. The name-clash check runs on both passes. It does not
        /// catch the copy itself, because InsertEvent adds the event only in the second pass.
        /// </summary>
        private void InsertAspectEvent(EventDefinition aspectEvent, Insert insert, bool firstPass)
        {
            foreach (TypeDefinition type in _targetAssembly.MainModule.Types)
            {
                if (type.FullName.Equals("<Module>") || type.IsInterface) 
                    continue;
                if (_globalMaps.Types.ContainsValue(type)) 
                    continue;
                if (!Helper.CheckTarget(insert.TargetType, type.FullName)) 
                    continue;
                foreach (EventDefinition ev in type.Events)
                {
                    if (ev.Name.Equals(aspectEvent.Name))
                        throw new IllegalOperationException("Event '" + aspectEvent.Name + "' " + "can not be inserted into class '" + type.FullName + "', as an event with the same name already exist in this class.");
                }
                if (firstPass)
                    OutputFormatter.AddEvent(aspectEvent.DeclaringType.FullName + "." + aspectEvent.Name, type.FullName);

                // Looks up the backing field under the statement's own name. FindField skips the
                // access check for event statements, so the field's visibility need not match the
                // event's.
                FieldDefinition field = FindField(insert);
                // The field and accessor copies are made before the event so that the second-pass
                // InsertEvent can find the accessors in _localMaps for this target type.
                InsertField(field, type, firstPass);
                // Accessors go through InsertMethod directly, without the duplicate-signature
                // check that InsertAspectMethod performs, and with addToOutput false so that only
                // the event itself is reported.
                if (aspectEvent.AddMethod != null)
                    InsertMethod(aspectEvent.AddMethod, type, firstPass, false);
                if (aspectEvent.InvokeMethod != null)
                    InsertMethod(aspectEvent.InvokeMethod, type, firstPass, false);
                if (aspectEvent.RemoveMethod != null)
                    InsertMethod(aspectEvent.RemoveMethod, type, firstPass, false);
                InsertEvent(aspectEvent, type, firstPass);
            }
        }

        /// <summary>
        /// The first pass does nothing here. In the second pass the event is cloned and its
        /// accessors are replaced by the copies registered for typeDef. A missing accessor copy
        /// yields null from Lookup rather than an exception at this point.
        /// </summary>
        private void InsertEvent(EventDefinition aspectEvent, TypeDefinition typeDef, Boolean firstPass)
        {
            if (!firstPass)
            {
                EventDefinition ed = aspectEvent.Clone();
                // Attributes are dropped from the clone and re-added below through
                // CopyAndUpdateAttribute, which receives both the aspect type and the target type
                // along with the global maps.
                ed.CustomAttributes.Clear();

                if (aspectEvent.AddMethod != null)
                    ed.AddMethod = _localMaps.Methods.Lookup(typeDef, aspectEvent.AddMethod);
                
                if (aspectEvent.InvokeMethod != null)
                    ed.InvokeMethod = _localMaps.Methods.Lookup(typeDef, aspectEvent.InvokeMethod);
                
                if (aspectEvent.RemoveMethod != null)
                    ed.RemoveMethod = _localMaps.Methods.Lookup(typeDef, aspectEvent.RemoveMethod);

                // Simple case: event type is in the same assembly.
                if (aspectEvent.EventType.Scope == aspectEvent.DeclaringType.Scope)
                {
                    // An event type declared in the aspect assembly has to have been introduced by
                    // some statement. No entry means it was never introduced; an ambiguous entry
                    // means the same type was inserted in several places, so no single reference
                    // can be chosen.
                    GlobalMapperEntry<TypeReference> entry = _globalMaps.TypeReferences.Lookup(aspectEvent.EventType);
                    if (entry == null)
                        throw new IllegalOperationException("Unable to locate the class '" + aspectEvent.EventType.FullName + "' in the target assembly. This class is used by the event '" + aspectEvent.Name + "', which you have specified should be inserted into the target assembly. Please specify that the class '" + aspectEvent.EventType.FullName + "' should be introduced as well using the pointcut file.");
                    if (entry.IsAmbiguousReference)
                        throw new IllegalOperationException("Unable to locate the class '" + aspectEvent.EventType.FullName + "', which is used by the event '" + aspectEvent.Name + "'. The class '" + aspectEvent.EventType.FullName + "' is inserted at multiple locations in the target assembly (thus causing the reference to this class to be ambiguous).");
                    ed.EventType = entry.Reference;
                }
                else
                {
                    // Sanity check: is the type available to the target assembly? print warning if not.
                    if (!Weaver.Helper.IsAssemblyInRefs(typeDef.Module.AssemblyReferences, aspectEvent.EventType)
                        && !Weaver.Helper.IsAssemblyTarget(aspectEvent.EventType, typeDef))
                        OutputFormatter.AddWarning("It is not possible to type check the usage of '" + aspectEvent.EventType.FullName + "'. Please make sure that this class is available from the target assembly.");
                    // A type from another assembly is either found among the target's own types,
                    // when it lives in the target assembly, or imported as an external reference.
                    // The warning above only flags a type that the target assembly neither defines
                    // nor references.
                    if (Weaver.Helper.IsAssemblyTarget(aspectEvent.EventType, typeDef))
                        ed.EventType = Weaver.Helper.FindLocalType(typeDef, aspectEvent.EventType);
                    else
                        ed.EventType = typeDef.Module.Import(aspectEvent.EventType);
                }

                // Add all attributes
                foreach (CustomAttribute attribute in aspectEvent.CustomAttributes)
                    ed.CustomAttributes.Add(_weaver.CopyAndUpdateAttribute(aspectEvent.DeclaringType,typeDef, _globalMaps, attribute));

                typeDef.Events.Add(ed);
                typeDef.Module.Import(typeDef);
            }
        }

        /// <summary>
        /// Scans the aspect assembly's main module for a type whose FullName equals insert.Type
        /// exactly. The first event that matches by name, by event type (unless the return type is
        /// Any) and by the access of its add accessor is returned. An event without an add accessor
        /// skips the access check.
        /// </summary>
        private EventDefinition FindEvent(Insert insert)
        {
            foreach (TypeDefinition type in _aspectAssembly.MainModule.Types)
            {
                if (type.FullName.Equals(insert.Type))
                {
                    foreach (EventDefinition ev in type.Events)
                    {
                        if (!ev.Name.Equals(insert.Name))
                            continue;
                        if (insert.ReturnType.Type != ReturnTypeEnum.Any && !Helper.IsTypeEqual(insert.ReturnType.SpecificType, ev.EventType))
                            continue;
                        if (ev.AddMethod != null && !Helper.CheckAccessSpecifier(ev.AddMethod.Attributes, insert.Access))
                            continue;
                        return ev;
                    }
                }
            }
            throw new ConstructNotFoundException("The event '" + insert.Name + "' could not be found in class " + insert.Type + ".");
        }
        #endregion

        #region Private inserters: Type

        /// <summary>
        /// Types are introduced in one of two ways. If a type's namespace matches TargetType, one
        /// new top-level type is created in that namespace. Otherwise, for a non-wildcard
        /// TargetType naming a non-interface class, the type is added as a nested type of that
        /// class. The second pass recreates nothing; it finds the first-pass copy by name and
        /// completes it. The not-found warning is issued in the first pass only.
        /// </summary>
        private void InsertAspectType(TypeDefinition type, Insert insert, Boolean firstPass)
        {
            List<String> insertedNamespaces = new List<string>();
            Boolean match = false;
            // A copy of the target type list is walked here, because InsertType adds to that list
            // inside the loop.
            foreach (TypeDefinition typeDef in new System.Collections.ArrayList(_targetAssembly.MainModule.Types))
            {
                // Types with an empty namespace are skipped before either branch is tried, so a
                // class in the global namespace never receives a nested type.
                if (typeDef.Namespace == "")
                    continue;
                if (Helper.CheckTarget(insert.TargetType, typeDef.Namespace))
                {
                    if (firstPass)
                    {
                        // Many target types share a namespace, so the copy is created only once
                        // per namespace. For example, target types N.A and N.B both match N: the
                        // first one creates N.<aspect name> and the second one is skipped.
                        if (insertedNamespaces.Contains(typeDef.Namespace))
                            continue;

                        // The name, attributes and base type come from the aspect type. The base
                        // type here still refers to the aspect assembly; the second-pass
                        // InsertType replaces it. Visibility is converted to top-level form
                        // because the aspect type may itself be nested.
                        TypeDefinition newTypeDef = new TypeDefinition(type.Name, typeDef.Namespace, type.Attributes, type.BaseType);
                        newTypeDef.Attributes = MakeTypeUnNested(newTypeDef.Attributes);
                        InsertType(type, firstPass, newTypeDef);
                        insertedNamespaces.Add(typeDef.Namespace);
                        OutputFormatter.AddType(type.Name, typeDef.Namespace);
                        match = true;
                    }
                    else
                    {
                        // The first-pass copy is recognised by its simple name alone, among the
                        // types whose namespace matches.
                        if (type.Name.Equals(typeDef.Name))
                        {
                            InsertType(type, firstPass, typeDef);
                            match = true;
                        }
                    }
                }
                else if (!insert.TargetType.Contains("*") 
                    && Helper.CheckTarget(insert.TargetType, typeDef.FullName.Replace('/','.')) 
                    && !typeDef.IsInterface)
                {
                    if (firstPass)
                    {
                        // A nested type gets an empty namespace and a nested visibility.
                        // InsertType also adds it to the module's type list, so it is reachable
                        // both from its enclosing type and from MainModule.Types.
                        TypeDefinition newTypeDef = new TypeDefinition(type.Name, "", type.Attributes, type.BaseType);
                        newTypeDef.Attributes = MakeTypeNested(newTypeDef.Attributes);
                        typeDef.NestedTypes.Add(newTypeDef);
                        InsertType(type, firstPass, newTypeDef);
                        OutputFormatter.AddType(type.Name, typeDef.FullName);
                    }
                    else
                    {
                        // Every nested type of the matched class that carries the aspect type's
                        // name gets second-pass processing.
                        foreach (TypeDefinition nestedType in typeDef.NestedTypes)
                        {
                            if (nestedType.Name.Equals(type.Name))
                                InsertType(type, firstPass, nestedType);
                        }
                    }
                    // match is set on both passes, but it is only read for the first-pass warning.
                    match = true;
                }
            }
            if (firstPass && !match)
            {
                OutputFormatter.AddWarning("The namespace or type '" + insert.TargetType + "' was not found in the target assembly. The type '" + type.Name + "' has not been inserted into the target assembly.");
            }
        }

        /// <summary>
        /// Public becomes NestedPublic, and every other visibility becomes NestedAssembly. For
        /// example, an aspect type with NotPublic visibility is nested as NestedAssembly, and one
        /// that is already NestedPrivate also ends up NestedAssembly. Bits outside VisibilityMask
        /// are kept.
        /// </summary>
        private TypeAttributes MakeTypeNested(TypeAttributes typeAttributes)
        {
            if ((typeAttributes & TypeAttributes.VisibilityMask) == TypeAttributes.Public)
                return ((typeAttributes & ~TypeAttributes.VisibilityMask) | TypeAttributes.NestedPublic);
            else
                return ((typeAttributes & ~TypeAttributes.VisibilityMask) | TypeAttributes.NestedAssembly);
        }

        /// <summary>
        /// Each branch matches the visibility field exactly, so XOR with the same value clears just
        /// those bits. For example, NestedFamily ^ NestedFamily leaves 0, which is NotPublic, while
        /// NestedPublic ends up Public. A visibility that is already top-level is returned
        /// unchanged.
        /// </summary>
        private TypeAttributes MakeTypeUnNested(TypeAttributes typeAttributes)
        {
            if ((typeAttributes & TypeAttributes.VisibilityMask) == TypeAttributes.NestedPublic)
                return ((typeAttributes ^ TypeAttributes.NestedPublic) | TypeAttributes.Public);
            else if ((typeAttributes & TypeAttributes.VisibilityMask) == TypeAttributes.NestedAssembly)
                return (typeAttributes ^ TypeAttributes.NestedAssembly);
            else if ((typeAttributes & TypeAttributes.VisibilityMask) == TypeAttributes.NestedFamANDAssem)
                return (typeAttributes ^ TypeAttributes.NestedFamANDAssem);
            else if ((typeAttributes & TypeAttributes.VisibilityMask) == TypeAttributes.NestedFamily)
                return (typeAttributes ^ TypeAttributes.NestedFamily);
            else if ((typeAttributes & TypeAttributes.VisibilityMask) == TypeAttributes.NestedFamORAssem)
                return (typeAttributes ^ TypeAttributes.NestedFamORAssem);
            else if ((typeAttributes & TypeAttributes.VisibilityMask) == TypeAttributes.NestedPrivate)
                return (typeAttributes ^ TypeAttributes.NestedPrivate);
            else
                return typeAttributes;
        }

        /// <summary>
        /// In the first pass, shells for nested types are created recursively, then the type is
        /// added to the module and registered as the copy of the aspect type in both global type
        /// maps. The second pass fixes the base type, interfaces and attributes of a copy with the
        /// same name. Both passes then send every constructor, method, field, property and event
        /// through the per-member inserters, keyed by the copy.
        /// </summary>
        private void InsertType(TypeDefinition type, Boolean firstPass, TypeDefinition typeDef)
        {
            if (firstPass)
            {
                foreach (TypeDefinition nestedType in type.NestedTypes)
                {
                    // Inner shells keep their original namespace and attributes; only the
                    // outermost copy has its visibility converted by the caller.
                    TypeDefinition innerTypeDef = new TypeDefinition(nestedType.Name, nestedType.Namespace, nestedType.Attributes, nestedType.BaseType);
                    typeDef.NestedTypes.Add(innerTypeDef);
                    InsertType(nestedType, firstPass, innerTypeDef);
                }

                // Add type to target
                _targetAssembly.MainModule.Types.Add(typeDef);

                // Register type in map
                _globalMaps.Types.Add(type, typeDef);
                // When the same aspect type is introduced in several namespaces, this is called
                // once per copy. The second-pass lookups reject entries flagged
                // IsAmbiguousReference, which the error texts attribute to a type inserted at
                // several places.
                _globalMaps.TypeReferences.Add(type, typeDef);
            }
            else
            {
                if (type.Name.Equals(typeDef.Name))
                {
                    foreach (TypeDefinition nestedType in type.NestedTypes)
                    {
                        foreach (TypeDefinition inner in typeDef.NestedTypes)
                        {
                            // Nested types are paired with their first-pass shells by simple name.
                            if (nestedType.Name.Equals(inner.Name))
                                InsertType(nestedType, firstPass, inner);
                        }
                    }

                    // Base type
                    if (type.BaseType != null)
                    {
                        // Simple case: base type is in the same assembly.
                        if (type.BaseType.Scope == type.Scope)
                        {
                            // A base type from the aspect assembly must itself have been
                            // introduced, and at exactly one place. Otherwise the copy would
                            // inherit from a class that the target cannot reference.
                            GlobalMapperEntry<TypeReference> entry = _globalMaps.TypeReferences.Lookup(type.BaseType);
                            if (entry == null)
                                throw new IllegalOperationException("Unable to locate the class '" + type.BaseType.FullName + "' in the target assembly. This class is inherited by the class '" + type.Name + "', which you have specified should be inserted into the target assembly. Please specify that the class '" + type.BaseType.FullName + "' should be introduced as well using the pointcut file.");
                            if (entry.IsAmbiguousReference)
                                throw new IllegalOperationException("Unable to inherit the class '" + type.BaseType.FullName + "' from class '" + type.Name + "', as '" + type.BaseType.FullName + "' is inserted at multiple locations in the target assembly (thus causing the reference to this class to be ambiguous");
                            typeDef.BaseType = entry.Reference;
                        }
                        else
                        {
                            // Sanity check: is the type available to the target assembly? print warning if not.
                            if (!Weaver.Helper.IsAssemblyInRefs(typeDef.Module.AssemblyReferences, type.BaseType)
                                && !Weaver.Helper.IsAssemblyTarget(type.BaseType, typeDef))
                                OutputFormatter.AddWarning("It is not possible to type check the usage of '" + type.BaseType.FullName + "'. Please make sure that this class is available from the target assembly.");
                            // For a base type from another assembly, the same resolution is used
                            // as for event and field types: the target's own definition if the
                            // target assembly declares it, otherwise an imported reference.
                            if (Weaver.Helper.IsAssemblyTarget(type.BaseType, typeDef))
                                typeDef.BaseType = Weaver.Helper.FindLocalType(typeDef, type.BaseType);
                            else
                                typeDef.BaseType = typeDef.Module.Import(type.BaseType);
                        }
                    }

                    // Interfaces
                    foreach (TypeReference typeRef in type.Interfaces)
                    {
                        // Simple case: interface is in the same assembly.
                        if (typeRef.Scope == type.Scope)
                        {
                            // Interfaces are added to the copy in the aspect's order, and each one
                            // is resolved like the base type. The copy starts with no interfaces
                            // because the first pass builds it with a constructor rather than a
                            // clone.
                            GlobalMapperEntry<TypeReference> entry = _globalMaps.TypeReferences.Lookup(typeRef);
                            if (entry == null)
                                throw new IllegalOperationException("Unable to locate the interface '" + typeRef.Name + "' in the target assembly. This interface is implemented by the class '" + type.Name + "', which you have specified should be inserted into the target assembly. Please specify that the interface '" + typeRef.Name + "' should be introduced as well using the pointcut file.");
                            if (entry.IsAmbiguousReference)
                                throw new IllegalOperationException("Unable to insert the type '" + type.Name + "', as the interface '" + typeRef.Name + "', which is implemented by this type is inserted at multiple locations in the target assembly (thus causing the reference to this interface to be ambiguous");
                            typeDef.Interfaces.Add(entry.Reference);
                        }
                        else
                        {
                            // Sanity check: is the type available to the target assembly? print warning if not.
                            if (!Weaver.Helper.IsAssemblyInRefs(typeDef.Module.AssemblyReferences, typeRef)
                                && !Weaver.Helper.IsAssemblyTarget(typeRef, typeDef))
                                OutputFormatter.AddWarning("It is not possible to type check the usage of '" + typeRef.FullName + "'. Please make sure that this interface is available from the target assembly.");
                            if (Weaver.Helper.IsAssemblyTarget(typeRef, typeDef))
                                typeDef.Interfaces.Add(Weaver.Helper.FindLocalType(typeDef, typeRef));
                            else
                                typeDef.Interfaces.Add(typeDef.Module.Import(typeRef));
                        }
                    }

                    // Add all attributes
                    foreach (CustomAttribute attribute in type.CustomAttributes)
                        typeDef.CustomAttributes.Add(_weaver.CopyAndUpdateAttribute(type, typeDef, _globalMaps, attribute));
                }
            }
            
            // Add constructors
            foreach (MethodDefinition md in type.Constructors)
                InsertMethod(md, typeDef, firstPass, false);
            // Insert methods
            foreach (MethodDefinition md in type.Methods)
                InsertMethod(md, typeDef, firstPass, false);
            // Insert fields
            foreach (FieldDefinition fd in type.Fields)
                InsertField(fd, typeDef, firstPass);
            // Insert properties
            foreach (PropertyDefinition pd in type.Properties)
                InsertProperty(pd, typeDef, firstPass);
            // Events are inserted last, after their accessor methods and backing fields have gone
            // through the method and field inserters above. The second-pass InsertEvent needs
            // those copies in _localMaps for this type.
            foreach (EventDefinition ed in type.Events)
                InsertEvent(ed, typeDef, firstPass);
        }

        /// <summary>
        /// Compares insert.Type with the FullName after turning '/' into '.', so a nested aspect
        /// type is named with dots. The first type whose attributes pass the access check is
        /// returned; a name match that fails the access check keeps the search going.
        /// </summary>
        private TypeDefinition FindType(Insert insert)
        {
            foreach (TypeDefinition type in _aspectAssembly.MainModule.Types)
            {
                if (insert.Type.Equals(type.FullName.Replace('/','.')))
                    if (Helper.CheckAccessSpecifier(type.Attributes, insert.Access))
                        return type;
            }
            throw new ConstructNotFoundException("The class or interface '" + insert.Type + "' could not be found.");
        }
        #endregion

        #region Private inserters: Field
        /// <summary>
        /// Returns the first field in the exactly named aspect type that passes every filter. The
        /// access filter is skipped for event statements. An Instance kind rejects static fields
        /// and a Static kind rejects instance fields; any other invocation kind accepts both.
        /// </summary>
        private FieldDefinition FindField(Insert insert)
        {
            foreach (TypeDefinition typeDef in _aspectAssembly.MainModule.Types)
            {
                if (typeDef.FullName.Equals(insert.Type))
                {
                    foreach (FieldDefinition fd in typeDef.Fields)
                    {
                        if (!fd.Name.Equals(insert.Name))
                            continue;
                        if (insert.InsertType != InsertTypeEnum.Event && !Helper.CheckAccessSpecifier(fd.Attributes, insert.Access))
                            continue;
                        if(insert.ReturnType.Type != ReturnTypeEnum.Any && !Helper.IsTypeEqual(insert.ReturnType.SpecificType, fd.FieldType))
                            continue;
                        if (insert.InvocationKind == InvocationKindEnum.Instance && fd.IsStatic)
                            continue;
                        if (insert.InvocationKind == InvocationKindEnum.Static && !fd.IsStatic)
                            continue;
                        return fd;
                    }
                }
            }
            throw new ConstructNotFoundException("The field '" + insert.Name + "' could not be found in class " + insert.Type + ".");
        }

        /// <summary>
        /// The name-clash check runs only in the first pass. In the second pass the target type
        /// already holds the first-pass copy, so the same check would always fail.
        /// </summary>
        private void InsertAspectField(FieldDefinition aspectField, Insert insert, bool firstPass)
        {
            foreach (TypeDefinition type in _targetAssembly.MainModule.Types)
            {
                if (type.FullName.Equals("<Module>") || type.IsInterface)
                    continue;
                if (_globalMaps.Types.ContainsValue(type))
                    continue;
                if (!Helper.CheckTarget(insert.TargetType, type.FullName))
                    continue;
                if (firstPass)
                {
                    foreach (FieldDefinition field in type.Fields)
                    {
                        if (field.Name.Equals(aspectField.Name))
                            throw new IllegalOperationException("Field '" + aspectField.Name + "' " + "can not be inserted into class '" + type.FullName + "', as a field with the same name already exist in this class.");
                    }
                    OutputFormatter.AddField(aspectField.DeclaringType.FullName + "." + aspectField.Name, type.FullName);
                }
                InsertField(aspectField, type, firstPass);
            }
        }

        /// <summary>
        /// The first pass clones the field, registers the clone in all four field maps, removes its
        /// attributes and adds it to the target. The second pass fetches that clone, resolves its
        /// type and re-adds the attributes through the weaver.
        /// </summary>
        private void InsertField(FieldDefinition aspectField, TypeDefinition target, Boolean firstPass)
        {
            if (firstPass)
            {
                FieldDefinition newFieldDef = aspectField.Clone();
                _localMaps.Fields.Add(target, aspectField, newFieldDef);
                _localMaps.FieldReferences.Add(target, aspectField, newFieldDef);
                _globalMaps.Fields.Add(aspectField, newFieldDef);
                _globalMaps.FieldReferences.Add(aspectField, newFieldDef);
                newFieldDef.CustomAttributes.Clear();
                target.Fields.Add(newFieldDef);
                target.Module.Import(target);
            }
            else
            {
                FieldDefinition fd = _localMaps.Fields.Lookup(target, aspectField);
                // The clone still carries the aspect's field type, so its scope tells whether the
                // type came from the aspect assembly and must come from the global map, or from
                // elsewhere and must be found locally or imported.
                TypeReference typeRef = fd.FieldType;
                // Simple case: field type is in the same assembly.
                if (typeRef.Scope == aspectField.DeclaringType.Scope)
                {
                    GlobalMapperEntry<TypeReference> entry = _globalMaps.TypeReferences.Lookup(typeRef);
                    if (entry == null)
                        throw new IllegalOperationException("Unable to insert the field '" + aspectField.Name + "' into '" + target.FullName + "', as the field type ('" + aspectField.FieldType.FullName + "') is not defined in the target assembly. Please specify that this type should be introduced using the pointcut file.");
                    if (entry.IsAmbiguousReference)
                        throw new IllegalOperationException("Unable to insert the field '" + aspectField.Name + "' into '" + target.FullName + "', as the field type is inserted at multiple locations (and is thus ambiguous).");
                    fd.FieldType = entry.Reference;
                }
                else
                {
                    // Sanity check: is the type available to the target assembly? print warning if not.
                    if (!Weaver.Helper.IsAssemblyInRefs(target.Module.AssemblyReferences, typeRef)
                        && !Weaver.Helper.IsAssemblyTarget(typeRef, target))
                        OutputFormatter.AddWarning("It is not possible to type check the usage of '" + aspectField.FieldType.FullName + "'. Please make sure that this class is available from the target assembly.");
                    if (Weaver.Helper.IsAssemblyTarget(fd.FieldType, target))
                        fd.FieldType = Weaver.Helper.FindLocalType(target, fd.FieldType);
                    else
                        fd.FieldType = target.Module.Import(aspectField.FieldType);
                }
                // Add all attributes
                foreach (CustomAttribute attribute in aspectField.CustomAttributes)
                    fd.CustomAttributes.Add(_weaver.CopyAndUpdateAttribute(aspectField.DeclaringType, target, _globalMaps, attribute));
            }
        }
        #endregion

        #region Private inserters: Properties
        /// <summary>
        /// Access and invocation kind are checked on the getter when one exists; otherwise the
        /// setter is used, so a set-only property is filtered by its setter. The property type is
        /// compared last, unless the return type is Any.
        /// </summary>
        private PropertyDefinition FindProperty(Insert insert)
        {
            foreach (TypeDefinition type in _aspectAssembly.MainModule.Types)
            {
                if (type.FullName.Equals(insert.Type))
                {
                    foreach (PropertyDefinition property in type.Properties)
                    {
                        if (!property.Name.Equals(insert.Name))
                            continue;
                        if (property.GetMethod != null)
                        {
                            if (!Helper.CheckAccessSpecifier(property.GetMethod.Attributes, insert.Access))
                                continue;
                            if (!Helper.CheckInvocationKind(property.GetMethod, insert.InvocationKind))
                                continue;
                        }
                        else
                        {
                            if (!Helper.CheckAccessSpecifier(property.SetMethod.Attributes, insert.Access))
                                continue;
                            if (!Helper.CheckInvocationKind(property.SetMethod, insert.InvocationKind))
                                continue;
                        }
                        if (insert.ReturnType.Type != ReturnTypeEnum.Any && !Helper.IsTypeEqual(insert.ReturnType.SpecificType, property.PropertyType))
                            continue;
                        return property;
                    }
                }
            }
            throw new ConstructNotFoundException("The property : " + insert.Name + " was not found in class : " + insert.Type + ".");
        }

        /// <summary>
        /// Accessors are inserted first through InsertAspectMethod, which applies the method
        /// duplicate-signature check in the first pass and keeps them out of the method output. The
        /// property itself is then added to each matching, non-introduced, non-interface target
        /// type and reported once per target in the first pass.
        /// </summary>
        private void InsertAspectProperty(PropertyDefinition property, Insert insert, bool firstPass)
        {
            if (property.GetMethod != null)
                InsertAspectMethod(property.GetMethod, insert, firstPass, false);
            if(property.SetMethod != null)
                InsertAspectMethod(property.SetMethod, insert, firstPass, false);
            foreach (TypeDefinition type in _targetAssembly.MainModule.Types)
            {
                if (type.FullName.Equals("<Module>") || type.IsInterface)
                    continue;
                if (_globalMaps.Types.ContainsValue(type))
                    continue;
                if (!Helper.CheckTarget(insert.TargetType, type.FullName))
                    continue;
                InsertProperty(property, type, firstPass);
                if (firstPass)
                    OutputFormatter.AddProperty(property.DeclaringType.FullName + "." + property.Name, type.FullName); 
            }
        }

        /// <summary>
        /// The first pass adds an attribute-free clone. The second pass updates every property in
        /// typeDef with the aspect property's name, assigning the accessor copies registered for
        /// typeDef, then resolves the property type and re-adds the attributes.
        /// </summary>
        private void InsertProperty(PropertyDefinition property, TypeDefinition typeDef, Boolean firstPass)
        {
            if (firstPass)
            {
                PropertyDefinition propertyDef = property.Clone();
                propertyDef.CustomAttributes.Clear();
                typeDef.Properties.Add(propertyDef);
            }
            else
            {
                foreach (PropertyDefinition propertyDef in typeDef.Properties)
                {
                    if (!propertyDef.Name.Equals(property.Name))
                        continue;

                    if (property.GetMethod != null)
                        propertyDef.GetMethod = _localMaps.Methods.Lookup(typeDef, property.GetMethod);
                    if (property.SetMethod != null)
                        propertyDef.SetMethod = _localMaps.Methods.Lookup(typeDef, property.SetMethod);

                    // Simple case: return type of property is in the same assembly.
                    if (property.PropertyType.Scope == property.DeclaringType.Scope)
                    {
                        GlobalMapperEntry<TypeReference> entry = _globalMaps.TypeReferences.Lookup(property.PropertyType);
                        if (entry == null)
                            throw new IllegalOperationException("Unable to insert the property '" + property.Name + "' into '" + typeDef.FullName + "', as the property type ('" + property.PropertyType.FullName + "') is not defined in the target assembly. Please specify that this type should be introduced using the pointcut file.");
                        if (entry.IsAmbiguousReference)
                            throw new IllegalOperationException("Unable to insert the property'" + property.Name + "' into '" + typeDef.FullName + "', as the property type is inserted at multiple locations (and is thus ambiguous).");
                        propertyDef.PropertyType = entry.Reference;
                    }
                    else
                    {
                        if (!Weaver.Helper.IsAssemblyInRefs(typeDef.Module.AssemblyReferences, property.PropertyType)
                            && !Weaver.Helper.IsAssemblyTarget(property.PropertyType, typeDef))
                            OutputFormatter.AddWarning("It is not possible to type check the usage of '" + property.PropertyType.FullName + "'. Please make sure that this class is available from the target assembly.");

                        if (Weaver.Helper.IsAssemblyTarget(property.PropertyType, typeDef))
                            propertyDef.PropertyType = Weaver.Helper.FindLocalType(typeDef, property.PropertyType);
                        else
                            propertyDef.PropertyType = typeDef.Module.Import(property.PropertyType);
                    }

                    // Add all attributes
                    foreach (CustomAttribute attribute in property.CustomAttributes)
                        propertyDef.CustomAttributes.Add(_weaver.CopyAndUpdateAttribute(property.DeclaringType, typeDef, _globalMaps, attribute));
                    typeDef.Module.Import(typeDef);
                }
            }
        }

        #endregion

        #region Private inserters: Methods

        /// <summary>
        /// Returns the first method in the exactly named aspect type whose name, access, return
        /// type, invocation kind and argument list all match. A Void return type is checked by the
        /// "System.Void" name instead of IsTypeEqual, and Any skips the return check.
        /// </summary>
        protected MethodDefinition FindMethod(Insert insert)
        {
            foreach (TypeDefinition typeDef in _aspectAssembly.MainModule.Types)
            {
                if (typeDef.FullName.Equals(insert.Type))
                {
                    foreach (MethodDefinition md in typeDef.Methods)
                    {
                        if (!md.Name.Equals(insert.Method.Name))
                            continue;
                        if (!Helper.CheckAccessSpecifier(md.Attributes, insert.Access))
                            continue;
                        if (insert.ReturnType.Type == ReturnTypeEnum.Void)
                        {
                            if (!md.ReturnType.ReturnType.FullName.Equals("System.Void"))
                                continue;
                        }
                        else
                        {
                            if (insert.ReturnType.Type != ReturnTypeEnum.Any && !Helper.IsTypeEqual(insert.ReturnType.SpecificType, md.ReturnType.ReturnType))
                                continue;
                        }
                        if (!Helper.CheckInvocationKind(md, insert.InvocationKind))
                            continue;
                        if (!Helper.CheckArguments(insert.Method.ArgumentList, md.Parameters))
                            continue;
                        return md;
                    }
                }
            }
            throw new ConstructNotFoundException("Specified method (" + insert.Method.Name + ") could not be found.");
        }

        /// <summary>
        /// In the first pass the target is checked for a clash with the same name, the same
        /// static-ness, the same generic and parameter counts, and identical parameter type names
        /// position by position. The return type is not compared. For example, an aspect instance
        /// M(System.Int32) clashes with a target instance M(System.Int32) of any return type, but
        /// not with a static one.
        /// </summary>
        protected void InsertAspectMethod(MethodDefinition aspectMethod, Insert insert, Boolean firstPass, Boolean addToOutput)
        {
            foreach (TypeDefinition type in _targetAssembly.MainModule.Types)
            {
                if (type.FullName.Equals("<Module>") || type.IsInterface) 
                    continue;
                if (_globalMaps.Types.ContainsValue(type)) 
                    continue;
                if (!Helper.CheckTarget(insert.TargetType, type.FullName)) 
                    continue;
                if (firstPass)
                {
                    foreach (MethodDefinition md in type.Methods)
                    {
                        if (!md.Name.Equals(aspectMethod.Name))
                            continue;
                        if (md.IsStatic != aspectMethod.IsStatic)
                            continue;
                        if (md.GenericParameters.Count != aspectMethod.GenericParameters.Count)
                            continue;
                        if (md.Parameters.Count != aspectMethod.Parameters.Count)
                            continue;
                        Boolean isSignatureMatch = true;
                        for (int i = 0; i < md.Parameters.Count; i++)
                            if (!md.Parameters[i].ParameterType.FullName.Equals(aspectMethod.Parameters[i].ParameterType.FullName))
                            {
                                isSignatureMatch = false;
                                break;
                            }
                        if(isSignatureMatch)
                            throw new IllegalOperationException("Method '" + aspectMethod.Name + "' " + "can not be inserted into class '" + type.FullName + "', as a method with the same signature already exist in this class.");
                    }
                }
                InsertMethod(aspectMethod, type, firstPass, addToOutput);
            }
        }

        /// <summary>
        /// The first pass creates only an empty method with the aspect's name, attributes and
        /// return type, registers it in all four method maps and places constructors in
        /// Constructors and other methods in Methods. The second pass fetches that copy and lets
        /// the weaver build its body from the aspect method and both maps.
        /// </summary>
        private void InsertMethod(MethodDefinition aspectMethod, TypeDefinition typeDef, Boolean firstPass, Boolean addToOutput)
        {
            if (firstPass)
            {
                MethodDefinition md = new MethodDefinition(aspectMethod.Name, aspectMethod.Attributes, aspectMethod.ReturnType.ReturnType);
                _localMaps.Methods.Add(typeDef, aspectMethod, md);
                _localMaps.MethodReferences.Add(typeDef, aspectMethod, md);
                _globalMaps.Methods.Add(aspectMethod, md);
                _globalMaps.MethodReferences.Add(aspectMethod, md);
                if (aspectMethod.IsConstructor)
                    typeDef.Constructors.Add(md);
                else
                    typeDef.Methods.Add(md);
            }
            else
            {
                MethodDefinition md = _localMaps.Methods.Lookup(typeDef, aspectMethod);
                // A missing copy means the first pass never handled this aspect method for this
                // type, so it is reported as an internal error instead of being skipped.
                if (md != null)
                {
                    // Methods are reported in the second pass, whereas fields, properties, events
                    // and types are reported in the first pass.
                    if (addToOutput)
                        OutputFormatter.AddMethod(Helper.MethodToString(aspectMethod), md.DeclaringType.FullName);
                    _weaver.InsertMethod(aspectMethod, md, _localMaps, _globalMaps);
                    typeDef.Module.Import(typeDef);
                }
                else
                    throw new InternalErrorException("Unable to retrieve method from mapper in second pass.");
            }
        }

        #endregion
    }
}
