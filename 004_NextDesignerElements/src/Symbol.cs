/*
 * Wraps a mesh with a name, its own Guid and a parent Guid, and feeds it into the geometry, JSON
 * and element-export paths. Each constructor stores its own clone of the mesh passed in, and
 * ToRenderMesh and Clone hand out further clones. Move forwards the translation to the stored
 * mesh. Symbols can be compared within tolerance, singly or as ordered lists, turned into a
 * coloured Element with a property dictionary, and loaded in bulk from a dotbim file.
 */
using Newtonsoft.Json;
using NextDesignerElements.Attributes;
using NextDesignerElements.Enums;
using NextDesignerElements.Extensions;
using NextDesignerElements.Interfaces;
using NextDesignerElements.Parameters;
using NextDesignerElements.Settings;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerImportExport;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;

namespace NextDesignerElements
{

  public class Symbol : ParameterGroup, IElementConvertable, IComparableWithinTolerance, IHierarchyElement, IGuid, IJsonConvertable, ICloneElementWithGuidOrWithout<Symbol>
  {
    #region Properties

    [Property(UserMode.Basic, UnitType.None)]
    public string Name { get; set; }
    /// <summary>
    /// Get-only, but the referenced mesh is the symbol's own copy, and Move operates on it.
    /// </summary>
    public Mesh Mesh { get; }

    public Guid Guid { get; }

    /// <summary>
    /// Building Guid
    /// </summary>
    public Guid ParentGuid { get; }

    #endregion

    #region Constructors
    /// <summary>
    /// ParentGuid is not assigned here, so it keeps its default, Guid.Empty, like the other
    /// constructors without a parent argument.
    /// </summary>
    public Symbol(Mesh mesh)
    {
      Name = "Symbol";
      Mesh = mesh.Clone();
      Guid = Guid.NewGuid();
    }

    public Symbol(Mesh mesh, Guid guid)
    {
      Name = "Symbol";
      Mesh = mesh.Clone();
      Guid = guid;
      ParentGuid = Guid.Empty;
    }

    public Symbol(Mesh mesh, string name, Guid guid)
    {
      Name = name;
      Mesh = mesh.Clone();
      Guid = guid;
      ParentGuid = Guid.Empty;
    }

    public Symbol(Mesh mesh, Guid guid, Guid parentGuid)
    {
      Name = "Symbol";
      Mesh = mesh.Clone();
      Guid = guid;
      ParentGuid = parentGuid;
    }

    /// <summary>
    /// Newtonsoft uses this constructor when deserializing, matching its parameters by name to the
    /// serialized Mesh, Name, Guid and ParentGuid.
    /// </summary>
    [JsonConstructor]
    public Symbol(Mesh mesh, string name, Guid guid, Guid parentGuid)
    {
      Name = name;
      Mesh = mesh.Clone();
      Guid = guid;
      ParentGuid = parentGuid;
    }

    #endregion

    #region Methods
    public Symbol Clone(bool createNewGuid = false)
    {
      // By default the copy keeps the same Guid, so it still passes ToleranceEquals against this
      // symbol; passing true gives it a distinct identity.
      Guid guid = createNewGuid ? Guid.NewGuid() : Guid;
      return new Symbol(Mesh.Clone(), Name, guid, ParentGuid);
    }

    public void Move(Vector translationVector)
    {
      Mesh.Move(translationVector);
    }

    public override string ToString()
    {
      return "Symbol";
    }

    public Interval3D ToInterval3D()
    {
      return Mesh.ToInterval3D();
    }

    public List<Point> ToPoints()
    {
      return Mesh.ToPoints();
    }

    public Mesh ToRenderMesh()
    {
      // Returns a copy, so callers that render or change it cannot alter the symbol's stored mesh.
      return Mesh.Clone();
    }

    public string ToJson()
    {
      return JsonConvert.SerializeObject(this);
    }
    public static Symbol FromJson(string jsonString)
    {
      return JsonConvert.DeserializeObject<Symbol>(jsonString);
    }

    #endregion

    #region Methods: overrides

    public bool ToleranceEquals(IComparableWithinTolerance another)
    {
      // Any argument that is not a Symbol, null included, compares unequal.
      if (another is Symbol b)
      {
        return this.ToleranceEquals(b);
      }
      return false;
    }

    private bool ToleranceEquals(Symbol another)
    {
      // Guid is checked first, and the remaining fields are left to ToleranceEqualsWithoutGuid.
      if (Guid != another.Guid) { return false; }
      return ToleranceEqualsWithoutGuid(another);
    }

    /// <summary>
    /// Compares parent Guid and the exact name, then the mesh using the mesh's own tolerance check.
    /// This lets a Clone(true) copy match its source.
    /// </summary>
    public bool ToleranceEqualsWithoutGuid(Symbol another)
    {
      if (ParentGuid != another.ParentGuid) { return false; }
      if (Name != another.Name) { return false; }
      if (!Mesh.ToleranceEquals(another.Mesh)) { return false; }
      return true;
    }

    public Dictionary<string, string> ToProperties()
    {
      Dictionary<string, string> dictionary = new()
      {
        {this.ToClassAndPropertyKey(nameof(Name)), Name },
        {this.ToClassAndPropertyKey(nameof(Guid)), Guid.ToString() },
        {this.ToClassAndPropertyKey(nameof(ParentGuid)), ParentGuid.ToString() },
      };
      return dictionary;
    }

    public Element ToElement()
    {
      // The element reuses this symbol's Guid and takes its type name from GetType, so a derived
      // class would report its own name.
      return new Element(Mesh, ColorSettings.SymbolColor, ToProperties(), Guid, GetType().Name);
    }

    #endregion

    #region Equality

    public static bool ToleranceEquals(List<Symbol> a, List<Symbol> b)
    {
      // Two null lists are equal and exactly one null list is not. Otherwise the lists must have
      // equal length and match element by element in the same order, Guids included.
      if (a == null)
      {
        if (b == null)
        {
          return true;
        }
        else
        {
          return false;
        }
      }
      else
      {
        if (b == null)
        {
          return false;
        }
      }

      if (a.Count != b.Count)
      {
        return false;
      }

      for (int i = 0; i < a.Count; i++)
      {
        if (!a[i].ToleranceEquals(b[i]))
        {
          return false;
        }
      }
      return true;
    }

    #endregion

    #region Static Methods

    public static List<Symbol> GetFromDotbim(string path)
    {
      List<Symbol> result = new();
      var bim = DotbimTools.CreateFromDotbimFile(path);
      // Each element of the loaded dotbim file becomes one Symbol, in the order the file lists
      // them.
      foreach (Element i in bim.Elements)
      {
        result.Add(i.ToSymbol());
      }
      return result;
    }

    #endregion
  }
}
