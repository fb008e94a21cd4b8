-- Table Urls, the web pages that users visited, for MariaDB (reached through stubs/SqlServer).
-- Browser: 1 Internet Explorer, 2 Firefox, 3 Chrome. RedFlag: -1 flagged, 0 not.
CREATE TABLE IF NOT EXISTS Urls (
    Title VARCHAR(1024),
    Url VARCHAR(2048),
    User VARCHAR(128),
    Machine VARCHAR(128),
    Browser INT,
    TimeStamp DATETIME,
    Seconds INT,
    RedFlag INT
);
