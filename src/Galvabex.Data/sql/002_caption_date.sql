ALTER TABLE media ADD COLUMN caption_date TEXT;
