USE [DATABASE_NAME]
GO
CREATE TABLE [OnvifObjectDBModel]
(
    [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CameraName] UNIQUEIDENTIFIER NOT NULL,
    [EventTime] DATETIME2 NOT NULL,
    [CustomTag] NVARCHAR(MAX) NULL,
    [Snapshot] NVARCHAR(MAX) NULL,
    [HumanSpeed] INT NOT NULL,
    [VehicleSpeed1] INT NOT NULL,
    [VehicleSpeed2] INT NOT NULL,
    [VehicleSpeed3] INT NOT NULL,
    [CarCount] INT NOT NULL,
    [BusCount] INT NOT NULL,
    [TruckCount] INT NOT NULL,
    [BikeCount] INT NOT NULL,
    [HumanCount] INT NOT NULL,
    [ModifiedOn] DATETIME2 NOT NULL DEFAULT SYSUTCDATETIME()
)
GO
