/*
 * Holds a configurable dental order: patient, doctor and technician data, model and stump
 * materials, print model shape, order type, and an editable jaw whose tooth-spot modifiers drive
 * much of the derived state. Scans in Files are split into core files and overriding additional
 * files. The first core scan of each jaw type id (0 and 1) decides which jaw bones are enabled and
 * whether the stump material can be configured. Change notifications cascade through
 * OnPropertyChanged from Files to CoreFiles to JawBoneFiles, so derived lists and flags are raised
 * or recomputed whenever their inputs change. The constructor registers the validation rules and
 * hooks the patient and modifier-collection events that keep Name and the material state in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using at2.DotNet;
using Prism.Mvvm;
using Ralvirix.Environment;
using Ralvirix.Models;
using SharpDX;
using Ralvirix.EasyModel.Localization;

namespace Ralvirix.EasyModel.Models
{
  [System.Runtime.Serialization.DataContract]
  public class OrderConfigurable : OrderMinimum, IHasCache, IHaveGeometries, IHasDentalModelMaterials
  {
    /// <summary>
    /// Wired up for a specific implant validation.
    /// </summary>
    public const string VALIDATION_ERROR_IMPLANT = "implant";
    public const string VALIDATION_ERROR_STUMP_UNEXPECTED = "stump-unexpected";
    /// <summary>
    /// Error codes set by OnValidateOnce while StumpCountsMustMatch holds. COUNT_NOTATION means
    /// there are more stump files than removable modifiers on the jaw, and COUNT_FILES means there
    /// are fewer.
    /// </summary>
    public const string VALIDATION_ERROR_STUMP_COUNT_NOTATION = "stump-count-notation";
    public const string VALIDATION_ERROR_STUMP_COUNT_FILES = "stump-count-files";

    #region PROPERRTIES

    public Patient ForPatient { get { return _ForPatient; } }

    [System.Runtime.Serialization.DataMember(Name = "patient")]
    private Patient _ForPatient = new Patient();

    public Person Doctor { get { return _Doctor; } }

    [System.Runtime.Serialization.DataMember(Name = "doctor")]
    private Person _Doctor = new Person(Person.eValidationMode.FULL_NAME, Person.eNameSafeMode.LENGTH_ONLY);

    public Person Technician { get { return _Technician; } }

    [System.Runtime.Serialization.DataMember(Name = "technician")]
    private Person _Technician = new Person(Person.eValidationMode.FULL_NAME, Person.eNameSafeMode.LENGTH_ONLY);

    [System.Runtime.Serialization.DataMember(Name = "model-material-ref")]
    private PersistentReference<Material> _MaterialModelRef = new PersistentReference<Material>();

    /// <summary>
    /// Material of the dental model.
    /// </summary>
    public Material MaterialModel
    {
      get { return _MaterialModelRef.Data; }
      // There is no equality check, so assigning the same material still raises MaterialModel. The
      // notification is raised before OnMaterialModelChanged runs, so overrides already see the
      // new value.
      set
      {
        _MaterialModelRef.Data = value;
        RaisePropertyChanged(nameof(MaterialModel));

        OnMaterialModelChanged();
      }
    }

    private bool _IsMaterialStumpConfigurable = false;
    /// <summary>
    /// Recomputed by CheckIsMaterialStumpConfigurable whenever the print shape, the jaw bone files
    /// or the tooth-spot modifiers change. Only when its value flips does
    /// OnIsMaterialStumpConfigurableChanged re-raise MaterialStump, so the stump validator and
    /// bindings re-evaluate.
    /// </summary>
    public bool IsMaterialStumpConfigurable
    {
      get { return _IsMaterialStumpConfigurable; }
      protected set
      {
        this.SetProperty(ref _IsMaterialStumpConfigurable, value, OnIsMaterialStumpConfigurableChanged);

      }
    }

    [System.Runtime.Serialization.DataMember(Name = "stump-material-ref")]
    private PersistentReference<Material> _MaterialStumpRef = new PersistentReference<Material>();

    /// <summary>
    /// Material of the stump AND the neighbouring teeth.
    /// </summary>
    public Material MaterialStump
    {
      get { return _MaterialStumpRef.Data; }
      set
      {
        _MaterialStumpRef.Data = value;
        RaisePropertyChanged(nameof(MaterialStump));
      }
    }
    public string MaterialsCombinedNames
    {
      // When configurable, a missing stump material leaves a trailing separator: model "A" and no
      // stump gives "A;". A missing model with stump "B" gives ";B". When not configurable, a
      // missing model gives null.
      get { return IsMaterialStumpConfigurable ? MaterialModel?.Name + ';' + MaterialStump?.Name : MaterialModel?.Name; }
    }


    private bool _IsDesignReady = false;
    public bool IsDesignReady
    {
      get { return _IsDesignReady; }
      protected set { this.SetProperty(ref _IsDesignReady, value); }
    }


    [System.Runtime.Serialization.DataMember(Name = "model-shape-ref")]
    private PersistentReference<ModelShape> _PrintModelShapeRef = new PersistentReference<ModelShape>();



    public ModelShape PrintModelShape
    {
      get { return _PrintModelShapeRef.Data; }
      set
      {
        _PrintModelShapeRef.Data = value;
        RaisePropertyChanged(nameof(PrintModelShape));

        OnPrintModelShapeChanged();
      }
    }



    [System.Runtime.Serialization.DataMember(Name = "model-duplicates-ref")]
    private PersistentReference<ModelDuplicates> _ModelDuplicateInfoRef = new PersistentReference<ModelDuplicates>();

    public ModelDuplicates ModelDuplicateInfo
    {
      get { return _ModelDuplicateInfoRef.Data; }
      set
      {
        _ModelDuplicateInfoRef.Data = value;
        RaisePropertyChanged(nameof(ModelDuplicateInfo));
      }
    }

    /// <summary>
    /// Changes in this are notified by <see cref="ToothSpotModifier"/> collection changes and otherwise.
    /// </summary>
    [System.Runtime.Serialization.DataMember(Name = "jaw")]
    private Jaw _EditJaw = new Jaw();

    public Jaw EditJaw
    {
      get { return _EditJaw; }
      protected set
      {
        this.SetProperty(ref _EditJaw, value);
      }
    }

    private bool _HasGeometries = false;
    public bool HasGeometries
    {
      get { return _HasGeometries; }
      set
      {
        this.SetProperty(ref _HasGeometries, value, HasGeometriesChanged);
      }
    }


    [System.Runtime.Serialization.DataMember(Name = "sonderartikulation-ref")]
    private PersistentReference<Sonderartikulation> _SonderartikulationChoice = new PersistentReference<Sonderartikulation>();
    public Sonderartikulation SonderartikulationChoice
    {
      get { return _SonderartikulationChoice.Data; }
      set
      {
        _SonderartikulationChoice.Data = value;
        RaisePropertyChanged(nameof(SonderartikulationChoice));
      }
    }


    private string _SonderartikulationInformation = "";
    /// <summary>
    /// Free text with additional information
    /// </summary>
    [System.Runtime.Serialization.DataMember(Name = "sonderartikulation-information")]
    public string SonderartikulationInformation
    {
      get { return _SonderartikulationInformation; }
      set
      {
        // Input is cut to its first 1000 characters before invisible characters are removed and
        // leading whitespace is trimmed. A null value throws from Take.
        this.SetProperty(ref _SonderartikulationInformation, value.Take(1000).RemoveInvisible().BuildString().TrimStart());
      }
    }

    private string _Tag = "";

    [System.Runtime.Serialization.DataMember(Name = "tag")]
    public string Tag
    {
      get { return _Tag; }
      set
      {
        // Same normalization as SonderartikulationInformation: at most the first 1000 input
        // characters, invisible characters removed, leading whitespace trimmed.
        this.SetProperty(ref _Tag, value.Take(1000).RemoveInvisible().BuildString().TrimStart());
      }
    }

    [System.Runtime.Serialization.DataMember(Name = "order-type-ref")]
    private PersistentReference<OrderType> _TypeRef = new PersistentReference<OrderType>();

    public OrderType Type
    {
      get { return _TypeRef.Data; }
      set
      {
        _TypeRef.Data = value;
        RaisePropertyChanged(nameof(Type));
      }
    }

    #endregion

    protected virtual void HasGeometriesChanged(bool arg1, bool arg2) { }

    protected override void OnFilePropChanged(object sender, PropertyChangedEventArgs e)
    {
      //call this early so that derived CoreFiles handlers to get updated values
      base.OnFilePropChanged(sender, e);

      RaisePropertyChanged(nameof(AdditionalFiles));
      RaisePropertyChanged(nameof(CoreFiles));
    }

    #region PROPERTY_CHANGED_LISTEN

    /// <summary>
    /// Each RaisePropertyChanged below passes back through this override, so a Files change
    /// cascades. Files raises CoreFiles and AdditionalFiles, CoreFiles raises JawBoneFiles and the
    /// other filtered views, and JawBoneFiles re-enables bones and recomputes the stump flag.
    /// Because base runs last, listeners receive the derived names before the original one.
    /// </summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      if (e.From("Files"))
      {
        RaisePropertyChanged(nameof(CoreFiles));
        RaisePropertyChanged(nameof(AdditionalFiles));
      }
      if (e.From(nameof(CoreFiles)))
      {
        RaisePropertyChanged(nameof(CoreFilesAsList));
        RaisePropertyChanged(nameof(JawBoneFiles));
        RaisePropertyChanged(nameof(AbutmentFiles));
        RaisePropertyChanged(nameof(StumpFiles));
        RaisePropertyChanged(nameof(OcclusionFiles));
      }
      if (e.From(nameof(AdditionalFiles)))
      {
        RaisePropertyChanged(nameof(AdditionalFilesAsList));
      }
      if (e.From(nameof(JawBoneFiles)))
      {
        UpdateJawEnabled();
        IsMaterialStumpConfigurable = CheckIsMaterialStumpConfigurable();
      }
      if (e.From(nameof(PrintModelShape)))
      {
        UpdateJawEnabled();
      }

      // EditJaw and SonderartikulationChoice are re-raised because their validators branch on Type
      // being Designed or DesignPending.
      if (e.From(nameof(Type)))
      {
        RaisePropertyChanged(nameof(EditJaw));
        RaisePropertyChanged(nameof(SonderartikulationChoice));
      }

      base.OnPropertyChanged(e);
    }

    protected virtual void UpdateJawEnabled()
    {
      // Bone i is enabled only if a core scan of jaw type i exists and the print shape requires
      // modifiers, so a null shape disables both bones. This relies on EditJaw.Bones and
      // JawBoneFiles both having indexes 0 and 1.
      Scan[] tFiles = JawBoneFiles;
      for (int tJawTypeId = 0; tJawTypeId < 2; tJawTypeId++)
      {
        EditJaw.Bones[tJawTypeId].IsEnabled = tFiles[tJawTypeId] != null && PrintModelShape?.RequiresModifiers == true;
      }
    }

    protected virtual void OnIsMaterialStumpConfigurableChanged()
    {
      RaisePropertyChanged(nameof(MaterialStump));
    }

    protected virtual void OnMaterialModelChanged()
    {
    }

    protected virtual void OnPrintModelShapeChanged()
    {
      // EditJaw is re-raised because its validator checks modifiers only for shapes that require
      // them. The stump flag also depends on the shape, so it is recomputed here too.
      RaisePropertyChanged(nameof(EditJaw));

      IsMaterialStumpConfigurable = CheckIsMaterialStumpConfigurable();

    }

    public static bool CheckIsJawBone(FileMeta candidate, int typeId)
    {
      // Gives true only for a Scan whose type is a jaw bone with the given type id. Non-scans and
      // scans without a type give false.
      ScanType tCandidateType = (candidate as Scan)?.Type;
      return tCandidateType?.IsJawBone == true && tCandidateType?.JawBoneTypeId == typeId;
    }

    public Scan[] AdditionalFiles
    {
      get
      {
        // Considers only scans flagged Overrides and returns a fixed two-slot array with the first
        // such scan per jaw type id. A slot is null when no such scan exists, so callers must
        // expect nulls.
        IEnumerable<FileMeta> tRelevantFiles = Files.Where(pFile => (pFile as Scan)?.Overrides == true);
        return new Scan[2] { FileJawBone(tRelevantFiles, 0), FileJawBone(tRelevantFiles, 1) };
      }
    }

    public List<Scan> AdditionalFilesAsList
    {
      get { return AdditionalFiles.ToList(); }
    }

    public IEnumerable<FileMeta> CoreFiles
    {
      // CoreFiles is the complement of the overriding scans, so it includes non-scan files,
      // because a null Overrides never equals true.
      get { return Files.Where(pFile => (pFile as Scan)?.Overrides != true); }
    }

    public List<FileMeta> CoreFilesAsList
    {
      get { return CoreFiles.ToList(); }
    }

    public IEnumerable<FileMeta> StumpFiles
    {
      // Unlike JawBoneFiles, this filter and the occlusion and abutment filters run over all
      // Files, overriding scans included.
      get { return Files.Where(pFile => (pFile as Scan)?.Type?.IsRemoveable == true); }
    }


    public IEnumerable<FileMeta> OcclusionFiles
    {
      get { return Files.Where(pFile => (pFile as Scan)?.Type?.IsOcclusion == true); }
    }

    public IEnumerable<Scan> AbutmentFiles
    {
      get { return Files.Where(p => (p as Scan)?.Type?.HasAbutments == true).Cast<Scan>(); }
    }

    public bool HasTooManyJaws
    {
      // Any second core scan of the same jaw type id makes this true. HasTooLittleJaws is true
      // when neither type id has a core scan. One type-0 scan and no type-1 scan passes both
      // checks, and TestFilesContentValid rejects a failure of either.
      get { return CoreMaxillaCount > 1 || CoreMandibleCount > 1; }
    }

    public bool HasTooLittleJaws
    {
      get { return CoreMaxillaCount <= 0 && CoreMandibleCount <= 0; }
    }


    /// <summary>
    /// <c>[2]</c>, for mandible and maxilla each. Selects first file for that one.
    /// </summary>
    public Scan[] JawBoneFiles
    {
      // Built from CoreFiles only, so an overriding scan never counts as the jaw here. With two
      // type-0 core scans, slot 0 holds the first one.
      get { return new Scan[2] { FileJawBone(CoreFiles, 0), FileJawBone(CoreFiles, 1) }; }
    }


    public static Scan FileJawBone(IEnumerable<FileMeta> pIn, int typeId)
    {
      return pIn.FirstOrDefault(pFile => CheckIsJawBone(pFile, typeId)) as Scan;
    }

    protected int FileJawBoneCount(IEnumerable<FileMeta> pIn, int typeId)
    {
      return pIn.Count(pFile => CheckIsJawBone(pFile, typeId));
    }

    /// <summary>
    /// Number of files marked as maxilla jaw.
    /// </summary>
    protected int CoreMaxillaCount
    {
      get { return FileJawBoneCount(CoreFiles, 0); }
    }

    /// <summary>
    /// Number of files marked as mandible jaw.
    /// </summary>
    protected int CoreMandibleCount
    {
      get { return FileJawBoneCount(CoreFiles, 1); }
    }


    protected override string ExchangeIdGet_AdditionalInformation()
    {
      return ForPatient.FullName;
    }

    private void OnPatientPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // An empty or null full name makes Name fall back to the localized default display name. The
      // exchange id properties are raised along with the name.
      if (e.From(nameof(Patient.FullName)))
      {
        Name = string.IsNullOrEmpty(ForPatient.FullName) ? Strings.Shared_OrderConfigurableDisplayNameDefault : ForPatient.FullName;

        RaisePropertyChanged(nameof(ExchangeId));
        RaisePropertyChanged(nameof(ExchangeIdNoCreator));
      }
    }
    protected override bool TestFilesContentValid()
    {
      // The jaw count rules are checked before the base checks, so an order with no core jaw scan,
      // or with duplicate ones, fails without running them.
      if (HasTooLittleJaws)
      {
        return false;
      }
      if (HasTooManyJaws)
      {
        return false;
      }

      return base.TestFilesContentValid();
    }

    protected override void OnValidateOnce()
    {
      base.OnValidateOnce();

      // The error is cleared first, so a previously reported mismatch disappears once the counts
      // agree. For example, 3 removable-type files and 2 removable modifiers give COUNT_NOTATION,
      // 1 file and 2 modifiers give COUNT_FILES, and equal counts leave no error.
      SetPropertyError(nameof(StumpCountsMustMatch), null);
      if (StumpCountsMustMatch)
      {
        int tCountFiles = StumpFilesCount;
        int tCountNotation = StumpCount;
        if (tCountFiles > tCountNotation)
        {
          SetPropertyError(nameof(StumpCountsMustMatch), VALIDATION_ERROR_STUMP_COUNT_NOTATION);
        }
        if (tCountFiles < tCountNotation)
        {
          SetPropertyError(nameof(StumpCountsMustMatch), VALIDATION_ERROR_STUMP_COUNT_FILES);
        }
      }
    }



    /// <summary>
    /// <see langword="false"/> to not check total count.
    /// </summary>
    public bool StumpCountsMustMatch
    {
      get
      {
        // Counts are compared only for Designed orders whose print shape requires modifiers. In
        // every other case the StumpFilesCount validator instead demands that there be no stump
        // files.
        return PrintModelShape?.RequiresModifiers == true && Type == OrderTypes.Designed;
      }
    }

    protected int StumpCount
    {
      // Counts the modifiers on the jaw that are RemovableBase instances; this number is compared
      // against StumpFilesCount.
      get { return EditJaw.ToothSpotModifier.Count(p => p is RemovableBase); }
    }

    /// <summary>
    /// Number of files, that are both Stump type and actually file.
    /// </summary>
    public int StumpFilesCount
    {
      get { return StumpFiles.Count(); }
    }




    #endregion

    public virtual void ClearCache(int variant = 0)
    {
      foreach (JawBone tBone in EditJaw.Bones)
      {
        tBone.ClearCache();
      }
    }


    protected bool CheckIsMaterialStumpConfigurable()
    {
      // Gives true when the shape requires modifiers and at least one jaw index has both a
      // stump-or-neighbouring modifier and a core scan. A stump on bone 1 with no type-1 core scan
      // does not count.
      if (PrintModelShape?.RequiresModifiers != true)
      {
        return false;
      }

      Scan[] tJaws = JawBoneFiles;
      for (int i = 0; i < 2; i++)
      {
        if (EditJaw.Bones[i].StumpOrNeighbouringCount > 0 && tJaws[i] != null)
        {
          return true;
        }
      }
      return false;
    }

    protected virtual void OnToothSpotModifierChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // The stump flag is recomputed first. Each newly added modifier then gets this order as its
      // Materials source, while removed modifiers are left untouched. EditJaw is re-raised so its
      // validator sees the new modifier set.
      IsMaterialStumpConfigurable = CheckIsMaterialStumpConfigurable();

      e.ForEachOldNew<ToothSpotModifierBase>(oldi => { }, newi => { newi.Materials = this; });
      RaisePropertyChanged(nameof(EditJaw));
    }

    public OrderConfigurable()
    {
      RegisterValidatableChild(nameof(ForPatient), ForPatient);

      RegisterValidatableProperty(nameof(MaterialModel), () =>
      {
        return BooleanValidation(MaterialModel != null);
      });
      RegisterValidatableProperty(nameof(MaterialStump), () =>
      {
        // The stump material is required only while IsMaterialStumpConfigurable is true.
        return BooleanValidation(!IsMaterialStumpConfigurable || MaterialStump != null);
      });

      RegisterValidatableProperty(nameof(PrintModelShape), () =>
      {
        return BooleanValidation(PrintModelShape != null);
      });
      RegisterValidatableProperty(nameof(Type), () =>
      {
        return BooleanValidation(Type != null);
      });


      RegisterValidatableProperty(nameof(StumpFilesCount), () =>
      {
        // Stump files are allowed only when the counts must be matched. For any other shape or
        // order type, a single stump file makes this invalid.
        return BooleanValidation(StumpCountsMustMatch || StumpFilesCount <= 0);
      });

      RegisterValidatableProperty(nameof(SonderartikulationChoice), () =>
      {
        // A special articulation choice is required only for Designed orders.
        return BooleanValidation(Type == OrderTypes.Designed ? SonderartikulationChoice != null : true);
      });

      RegisterValidatableProperty(nameof(EditJaw), () =>
      {
        // Returns "*" when a shape that requires modifiers has none on either bone, and the
        // implant code when a DesignPending order has an implant reporting an error; otherwise
        // returns null. Any stops at the first failing implant, so later implants are not
        // validated in that pass.
        if (PrintModelShape?.RequiresModifiers == true)
        {
          if (EditJaw.Bones.Sum(p => p.ModifierCount<ToothSpotModifierBase>()) <= 0)
          {
            return "*";//required element is missing
          }
        }
        if (Type == OrderTypes.DesignPending)
        {
          bool containsErrors = EditJaw.ToothSpotModifier.Any(p =>
          {
            if (!(p is Implant))
            {
              return false;
            }
            p.ValidateOnce();
            return !string.IsNullOrEmpty(p.Error);
          });
          if (containsErrors)
          {
            return VALIDATION_ERROR_IMPLANT;//Has implant errors
          }
        }

        return null;
      });


      ForPatient.PropertyChanged += OnPatientPropertyChanged;
      ChangedExtensions.Init(OnPatientPropertyChanged, null);


      // The handler is attached and then run once with no event args, so the stump flag and the
      // EditJaw notification reflect the jaw's initial contents.
      EditJaw.ToothSpotModifier.CollectionChanged += OnToothSpotModifierChanged;
      OnToothSpotModifierChanged(null, null);
    }
  }
}
