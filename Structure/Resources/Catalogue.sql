-- The catalogue database: the tables and columns the catalogue code reads and writes.
-- One statement per ';' at a line end. Ids are given by the code (MAX(ID)+1), so they are plain INTEGER columns.
-- Types: INTEGER (Access Long), REAL (Double), TEXT (Text/Memo), BLOB (OLE object), DATETIME (Date/Time), BIT (Yes/No).
-- SearchTable and LampSearchTable are made by SearchTableManager.
-- The INSERTs are the rows every catalogue starts with: its structure version (the one the structure updater expects
-- of its template) and the versions of the editor, enums and structure it holds, the fixed nodes the code links under,
-- and the spectra the template lends to catalogues that lack them.
-- Column order follows the code's positional INSERTs (Information, InformationLink).

CREATE TABLE _ArticleStatus (ArticleID INTEGER, ArticleStatusID INTEGER);

CREATE TABLE _DatabaseStatus (Property TEXT, Value TEXT);

INSERT INTO _DatabaseStatus (Property, Value) VALUES ('IncrementalDatabaseVersion', '20');

INSERT INTO _DatabaseStatus (Property, Value) VALUES ('DBStructure', '3.9.1.0');

INSERT INTO _DatabaseStatus (Property, Value) VALUES ('MinRequiredDMTVersion', '3.9.1.0');

INSERT INTO _DatabaseStatus (Property, Value) VALUES ('EnumVersion', '3.9.1.0');

CREATE TABLE _Logging (TimeStamp DATETIME, Action INTEGER, ToolVersion TEXT, Manufacturer TEXT, Description TEXT);

CREATE TABLE AccessoryCombinationData (ID INTEGER, HashValue TEXT);

CREATE TABLE AccessoryCombinations (ID INTEGER, AccessoryNodeId INTEGER, OrderNo INTEGER);

CREATE TABLE Article (ID INTEGER, InternalIdentifier TEXT, TimeStamp DATETIME, Manufacturer TEXT, LastModified DATETIME);

CREATE TABLE ArticleAccessoryModifications (ArticleNodeId INTEGER, AccessoryCombinationId INTEGER, ModificationId INTEGER);

CREATE TABLE DA_Attributes (ID INTEGER, Name TEXT, NameId INTEGER, CategoryId INTEGER, SectionId INTEGER, TypeId INTEGER, TypeNumber TEXT, SortIndex INTEGER, ProductPart TEXT, SearchCategory TEXT);

CREATE TABLE DA_Category (ID INTEGER, Name TEXT, SectionId INTEGER, Flag BIT, SortNo INTEGER);

CREATE TABLE DA_RuleMasking (AttributeId INTEGER, RuleName TEXT, MaskedName TEXT, IsHidden BIT);

CREATE TABLE DA_Section (ID INTEGER, Name TEXT, NodeType INTEGER, NodeSubType INTEGER);

CREATE TABLE DA_SectionNodes (SectionId INTEGER, NodeTypeId INTEGER, NodeSubTypeId INTEGER);

CREATE TABLE DA_Type (ID INTEGER, Name TEXT);

CREATE TABLE FileContent (ID INTEGER, BinaryContent BLOB, CheckSum TEXT, FileCategory INTEGER);

CREATE TABLE FileName (ID INTEGER, Label TEXT, FileContentID INTEGER);

CREATE TABLE Geometry (ID INTEGER, GeometryTypeID INTEGER, Shape2DID INTEGER, Shape3DID INTEGER, Color INTEGER, SizeX REAL, SizeY REAL, SizeZ REAL, IncludedInMeasurement BIT, Rotatable BIT);

CREATE TABLE GeometryHeightLightEmittingObject (ID INTEGER, HeightC0 REAL, HeightC90 REAL, HeightC180 REAL, HeightC270 REAL);

CREATE TABLE GeometryModification (ID INTEGER, Axis INTEGER, MinAngle REAL, MaxAngle REAL, Step REAL, DefaultAngle REAL, BasicAngle REAL, Displacement REAL, MinDisplacement REAL, MaxDisplacement REAL);

CREATE TABLE GeometryValues (MountingType INTEGER, Shape3D INTEGER, Shape2D INTEGER, DefaultDistanceEnabled BIT, MountingHeightEnabled BIT, DataItemWidthEnabled BIT, DataItemLengthEnabled BIT, DataItemHeightEnabled BIT, LeoWidthEnabled BIT, LeoLengthEnabled BIT, PictureSet INTEGER, Recessed BIT);

CREATE TABLE HierarchyNode (NodeID INTEGER, LanguageID INTEGER, PreviousNodeID INTEGER, HierarchyLevel INTEGER, SortNo INTEGER, NodePresentationTypeID INTEGER);

CREATE TABLE Information (ID INTEGER, DialDefined INTEGER, SortNo INTEGER, InformationTypeID INTEGER, Content TEXT, NumericContent REAL);

CREATE TABLE InformationLink (ParentID INTEGER, ChildID INTEGER, SortNo INTEGER);

CREATE TABLE InformationType (ID INTEGER, Label TEXT, DialDefined INTEGER);

CREATE TABLE LampAccessoryModifications (LampNodeId INTEGER, AccessoryCombinationId INTEGER, ModificationId INTEGER);

CREATE TABLE LampData (ID INTEGER, Load REAL, Flux REAL, ColorIndex INTEGER, CorrectionFactor REAL, LifeTime REAL, CIELampTypeID INTEGER, EmergencyBallastLumenFactor REAL, Manufacturer TEXT, ILCOS TEXT, Voltage REAL, Socket TEXT, ControlGearType TEXT, LastModified DATETIME, IsAbsolutePhotometry INTEGER, Efficacy REAL, IntegratedBallast INTEGER, ZVEI TEXT, UtilityFrequency TEXT, RequiredBallast INTEGER, BeamAngle REAL, ColorTemp TEXT, IsHidden BIT, Shape INTEGER, Length REAL, Width REAL, Height REAL, EnergyLabel TEXT, CurrentType INTEGER, MaintenanceType INTEGER);

CREATE TABLE LampMF (ID INTEGER, BurningTime REAL, LumenMaintenanceFactor REAL, SurvivalFactor REAL);

CREATE TABLE LanguageDependentInfo (ID INTEGER, LanguageID INTEGER, DialDefined INTEGER, LanguageDependentInfoTypeID INTEGER, Content TEXT, SortNo INTEGER, CopiedFrom INTEGER, TypeName TEXT);

CREATE TABLE LanguageDependentInfoLink (ParentID INTEGER, ChildID INTEGER, ChildTableNameID INTEGER, SortNo INTEGER, TypeName TEXT);

CREATE TABLE LanguageDependentInfoType (ID INTEGER, Label TEXT, DialDefined INTEGER);

CREATE TABLE LightEmittingObjMF (ID INTEGER, MaintenanceInterval REAL, MaintenanceFactorVeryClean REAL, MaintenanceFactorClean REAL, MaintenanceFactorNormal REAL, MaintenanceFactorDirty REAL);

CREATE TABLE Link (ParentID INTEGER, ChildID INTEGER, ChildTableNameID INTEGER, SortNo INTEGER);

CREATE TABLE LS_Attribute (AttributeID INTEGER, AttributeGroupId INTEGER, ReplicationId TEXT, InternalName TEXT, ParentId INTEGER, AttributeType INTEGER, DataMiningKeywords TEXT);

CREATE TABLE LS_AttributeGroup (AttributeGroupID INTEGER, ReplicationId TEXT, InternalName TEXT);

CREATE TABLE LS_AttributeGroupText (AttributeGroupID INTEGER, LanguageID INTEGER, DisplayName TEXT);

CREATE TABLE LS_AttributeText (AttributeID INTEGER, LanguageID INTEGER, DisplayName TEXT);

CREATE TABLE LS_AttributeValues (ArticleNodeId INTEGER, AttributeID INTEGER, TextValue TEXT, MinValue REAL, MaxValue REAL, SingleValue REAL, DataState INTEGER, IsDataMined INTEGER, DataMinerVersion INTEGER);

CREATE TABLE LumDistType (ID INTEGER, LanguageID INTEGER, Content TEXT);

CREATE TABLE LuminairePictures (ID INTEGER, BinaryContent BLOB);

CREATE TABLE LuminaireTypeInformation (ID INTEGER, MountingType INTEGER, Shape2D INTEGER, Shape3D INTEGER, LumDistType INTEGER, GUIShapeID INTEGER, DataItemPosY REAL, LeoPosX REAL, LeoPosY REAL, LeoPosZ REAL, DefaultDistanceID INTEGER, MountingHeightID INTEGER, DataItemTextXID INTEGER, DataItemTextYID INTEGER, DataItemTextZID INTEGER, LeoTextXID INTEGER, LeoTextYID INTEGER, LeoTextZID INTEGER, Picture INTEGER, Comment TEXT);

CREATE TABLE MountingInformation (ID INTEGER, MountingTypeMappingID INTEGER, DialDefined INTEGER, DefaultDistance REAL, MountingHeight REAL);

CREATE TABLE MountingTypeMapping (ID INTEGER, LanguageDependentInfoID INTEGER, DialuxID INTEGER, DialDefined INTEGER);

CREATE TABLE Node (ID INTEGER, NodeTypeID INTEGER, NodeSubTypeID INTEGER, Label TEXT);

-- fixed nodes 1..10 (type CatalogPart; 2 design criteria, 3 objects and regions, 4 pool, 5 assigned, 6 manufacturer information,
-- 8 translatable objects, 9 LUMsearch applications) and the luminaire manager (35),
-- which every luminaire hangs under; it hangs under node 1, so the clean-up keeps it
INSERT INTO Node (ID, NodeTypeID, NodeSubTypeID, Label) VALUES (1, 4, 0, ''), (2, 4, 0, ''), (3, 4, 0, ''), (4, 4, 0, ''), (5, 4, 0, ''), (6, 4, 0, ''), (7, 4, 0, ''), (8, 4, 0, ''), (9, 4, 0, ''), (10, 4, 0, ''), (35, 35, 0, '');

CREATE TABLE NodeLink (ParentID INTEGER, ChildID INTEGER, SortNo INTEGER);

INSERT INTO NodeLink (ParentID, ChildID, SortNo) VALUES (1, 35, 0);

CREATE TABLE NodeSubType (ID INTEGER, Label TEXT);

CREATE TABLE NodeType (ID INTEGER, Label TEXT);

CREATE TABLE PhotometryData (ID INTEGER, PosX REAL, PosY REAL, PosZ REAL, RotX REAL, RotY REAL, RotZ REAL, LumDistTypeID INTEGER, DimValue REAL, Emergency BIT, CIELightEmittingObjTypeID INTEGER, ParasiticPower REAL, FluxCorrectionFactor REAL, LampCanOverridePhotometry BIT, LampUpdateFlag INTEGER, LDTInsertionSide INTEGER);

CREATE TABLE ProductType (ID INTEGER, LanguageID INTEGER, Label TEXT);

CREATE TABLE PropertyTranslation (ParentTableID INTEGER, ParentID INTEGER, LanguageDependentInfoID INTEGER, SortNo INTEGER);

CREATE TABLE Shape3D (ID INTEGER, LanguageID INTEGER, Label TEXT);

CREATE TABLE Spectrum (ID INTEGER, Label TEXT, Content TEXT, Type INTEGER);

-- equal-energy illuminant, 380-780 nm in 5 nm steps, one 'wavelength<tab>value' line each
INSERT INTO Spectrum (ID, Label, Content, Type) VALUES (1, 'Equal energy', replace(replace('380:1/385:1/390:1/395:1/400:1/405:1/410:1/415:1/420:1/425:1/430:1/435:1/440:1/445:1/450:1/455:1/460:1/465:1/470:1/475:1/480:1/485:1/490:1/495:1/500:1/505:1/510:1/515:1/520:1/525:1/530:1/535:1/540:1/545:1/550:1/555:1/560:1/565:1/570:1/575:1/580:1/585:1/590:1/595:1/600:1/605:1/610:1/615:1/620:1/625:1/630:1/635:1/640:1/645:1/650:1/655:1/660:1/665:1/670:1/675:1/680:1/685:1/690:1/695:1/700:1/705:1/710:1/715:1/720:1/725:1/730:1/735:1/740:1/745:1/750:1/755:1/760:1/765:1/770:1/775:1/780:1/', ':', char(9)), '/', char(10)), 1);

CREATE TABLE TableName (ID INTEGER, Content TEXT, PrimaryKeyName TEXT);
