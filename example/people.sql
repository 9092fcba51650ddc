INSERT INTO People (Id, Name, City)
VALUES (@Id, @Name, @City);
