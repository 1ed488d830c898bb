-- Example input for avm.db (sqlite3 ZalleTix/avm.db < stubs/example-items.sql, once the
-- program has created the database): a panel, an area (Lenel area 1) and two zones (Lenel zones
-- 1 and 2) on cameras of the ACC stand-in's example data.
INSERT INTO Items (CustomId, Guid, MapItemGuid, ServerId, CameraId, AssociatedAlarmId, ParentId, Type, CustomKind, Name, Description, Status,
    ArmOnPartialArm, ArmDelaySeconds, ActivityType, Enabled, Active, Alarmed, Armed, Prearmed, PartialArmed, Inhibited, Isolated, AlarmConfirmed, UpdatedInMap, Properties)
VALUES
    (0, lower(hex(randomblob(16))), '00000000-0000-0000-0000-000000000000', 0, '', NULL, 0, 1, 0, 'Panel 1', '', 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 1, 0, '{}'),
    (1, lower(hex(randomblob(16))), '00000000-0000-0000-0000-000000000000', 0, '', NULL, 1, 2, 0, 'Area 1', '', 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 1, 0, '{}'),
    (1, lower(hex(randomblob(16))), '00000000-0000-0000-0000-000000000000', 0, 'cam-1', NULL, 2, 3, 0, 'Line 1', '', 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 1, 0, '{}'),
    (2, lower(hex(randomblob(16))), '00000000-0000-0000-0000-000000000000', 0, 'cam-2', NULL, 2, 3, 0, 'Door', '', 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 1, 0, '{}');
